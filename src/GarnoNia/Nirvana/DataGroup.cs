/*
 * Wraps a client data group to expose its streams, publishers and nested groups, and to send
 * events to it. The constructor takes the session and a destination naming the group from the
 * wrapped group once. The session resolves streams and groups and performs writes, while the
 * destination tags registered events. Children, Parents and Streams wrap each underlying group or
 * stream in a new object, lazily, each time they are enumerated.
 */
using com.lanritro.nirvana.client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarnoNia.Nirvana
{
    class DataGroup : IDataGroup
    {
        internal readonly nDataGroup nDataGroup;
        internal readonly nSession _session;
        
        private readonly IDestination _destination;

        internal DataGroup(nDataGroup nDataGroup)
        {
            this.nDataGroup = nDataGroup;
            this._session = nDataGroup.getSession();
            this._destination = new Destination(nDataGroup.Name, DestinationType.DataGroup);
        }


        public IEnumerable<IDataGroup> Children
        {
            get
            {
                // Select is deferred, so the underlying group list is read when the result is
                // enumerated, not when the property is read.
                return this.nDataGroup._getGroups().Select(x => new DataGroup(x));
            }
        }

        public String Name
        {
            get
            {
                return this.nDataGroup.Name;
            }
        }

        public IEnumerable<IDataGroup> Parents
        {
            get
            {
                return this.nDataGroup.getGroupsContaining().Select(x => new DataGroup(x));
            }
        }

        public IEnumerable<String> Publishers
        {
            get
            {
                return this.nDataGroup.getPublishers();
            }

        }

        public IEnumerable<IDataStream> Streams
        {
            get
            {
                return this.nDataGroup.getStreams().Select(x => new DataStream(x, this._session));
            }
        }

        public void AddStream(IDataStream stream)
        {
            nDataStream dStream = stream.TonDataStream();
            this.nDataGroup.add(dStream);
        }

        public void AddStream(String streamId)
        {
            // Looks the name up in the session's default data group, so any stream the session
            // knows can be added, not only members of this group.
            nDataStream dStream = this._session.getDefaultDataGroup().getStream(streamId);
            this.nDataGroup.add(dStream);
        }

        public void RemoveStream(IDataStream stream)
        {
            nDataStream dStream = stream.TonDataStream();
            this.nDataGroup.remove(dStream);
        }

        public void RemoveStream(String streamId)
        {
            // Unlike AddStream by name, this looks the stream up in this group itself.
            nDataStream dStream = this.nDataGroup.getStream(streamId);
            this.nDataGroup.remove(dStream);
        }

        public void AddPublisher(String subject)
        {
            this.nDataGroup.addPublisher(subject);
        }

        public void RemovePublisher(String subject)
        {
            this.nDataGroup.removePublisher(subject);
        }


        public void AddDataGroup(IDataGroup group)
        {
            // Converts the wrapper back to a client group through the session. A null result is
            // reported with the group's name rather than passed on to add.
            var dg = group.TonDataGroup(this._session);
            if (dg == null)
            {
                throw new InvalidOperationException("Data group not found: " + group.Name);
            }
            this.nDataGroup.add(dg);
        }

        public void RemoveDataGroup(IDataGroup group)
        {
            var dg = group.TonDataGroup(this._session);
            if (dg == null)
            {
                throw new InvalidOperationException("Data group not found: " + group.Name);
            }
            this.nDataGroup.remove(dg);
        }

        public IDataGroup CreateDataGroup(String name)
        {
            // The group is created through the session before it is attached. If attaching throws,
            // the new group still exists without this parent.
            IDataGroup group = this._session.CreateDataGroup(name);
            this.AddDataGroup(group);
            return group;
        }

        public IDataGroup CreateDataGroup(String name, ConflationBehaviour behaviour, TimeSpan interval)
        {
            IDataGroup group = this._session.CreateDataGroup(name, behaviour, interval);
            this.AddDataGroup(group);
            return group;
        }


        public IRegisteredEvent CreateRegisteredEvent()
        {
            nRegisteredEvent evt = this.nDataGroup.createRegisteredEvent();
            // Every registered event from this group is tagged with the same destination built in
            // the constructor.
            return new RegisteredEvent(evt, this._destination);
        }

        public void Send(IMessage message)
        {
            var evt = message.ToConsumeEvent();
            // Writes the single event straight to the group rather than through a Batch.
            this._session.writeDataGroup(evt, this.nDataGroup);
        }
    }
}
