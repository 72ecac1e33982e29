/*
 * Represents the session's default data group as an IDataGroup. Structural changes (adding or
 * removing streams and groups) throw NotSupportedException through ThrowReadonly. Publishers can
 * still be added and removed, and messages can still be sent. It has no parents, its children are
 * the session's top-level groups, and new groups are created through the nSessionEx extensions on
 * the captured session. Streams and children are rebuilt as new wrappers on every enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
    class RootDataGroup : IDataGroup
    {
        internal readonly nDataGroup nDataGroup;
        /// <summary>
        /// Read from the group once at construction and used for children, streams, group creation
        /// and sending.
        /// </summary>
        internal readonly nSession _session;
        private readonly IDestination _destination;


        internal RootDataGroup(nDataGroup nDataGroup)
        {
            this.nDataGroup = nDataGroup;
            _session = nDataGroup.getSession();
            // Every registered event created here carries this destination, built from the group
            // name with the DataGroup type.
            _destination = new Destination(nDataGroup.Name, DestinationType.DataGroup);
        }

        #region IDataGroup Members

        public IEnumerable<IDataGroup> Children
        {
            // Deferred query: each enumeration asks the session again and wraps matching groups in
            // new DataGroup objects, so results reflect the current groups but are not the same
            // instances.
            get { return
          _session.getDataGroups().Where(x => x.getGroupsContaining().Length == 0).Select(x=> new DataGroup(x));} // the only way to get all
        }                                                                                                         // child groups is to look at every group

        public string Name => nDataGroup.Name;

        public IEnumerable<IDataGroup> Parents => Enumerable.Empty<IDataGroup>();

        public IEnumerable<string> Publishers => nDataGroup.getPublishers();

        public IEnumerable<IDataStream> Streams
        {
            get { return nDataGroup.getStreams().Select(x => new DataStream(x, _session)); }
        }

        public void AddStream(IDataStream stream)
        {
            ThrowReadonly();
        }

        public void AddStream(string streamId)
        {
            ThrowReadonly();
        }

        public void RemoveStream(IDataStream stream)
        {
            ThrowReadonly();
        }

        public void RemoveStream(string streamId)
        {
            ThrowReadonly();
        }

        public void AddPublisher(string subject)
        {
            nDataGroup.addPublisher(subject);
        }

        public void RemovePublisher(string subject)
        {
            nDataGroup.removePublisher(subject);
        }

        public void AddDataGroup(IDataGroup group)
        {
            ThrowReadonly();
        }

        public void RemoveDataGroup(IDataGroup group)
        {
            ThrowReadonly();
        }

        public IDataGroup CreateDataGroup(string name)
        {
            return _session.CreateDataGroup(name);
        }

        public IDataGroup CreateDataGroup(string name, ConflationBehaviour behaviour, TimeSpan interval)
        {
            return _session.CreateDataGroup(name, behaviour, interval);
        }

        public IRegisteredEvent CreateRegisteredEvent()
        {
            nRegisteredEvent evt = nDataGroup.createRegisteredEvent();
            return new RegisteredEvent(evt, _destination);
        }

        public void Send(IMessage message)
        {
            // Throws NotSupportedException unless the message is this library's Message.
            nConsumeEvent evt = message.ToConsumeEvent();
            _session.writeDataGroup(evt, nDataGroup);
        }

        #endregion

        #region private helpers

        private static void ThrowReadonly()
        {
            throw new System.NotSupportedException("The default DataGroup is read-only");
        }

        #endregion
    }
}
