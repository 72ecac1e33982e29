/*
 * Adapts a client registered event to IRegisteredEvent. Payload and tag read and write the wrapped
 * event, change count and primary key are read from it, and both commit methods forward to it. The
 * destination comes from the creator, and the properties wrapper is built once in the constructor.
 * _evt is internal so that MessageEx can obtain the changed event.
 */
using System;
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
    class RegisteredEvent : IRegisteredEvent
    {
        internal readonly nRegisteredEvent _evt;
        private readonly IDestination _destination;
        private readonly IProperties _properties;

        public RegisteredEvent(nRegisteredEvent evt, IDestination destination)
        {
            _evt = evt;
            _destination = destination;
            _properties = new Properties(_evt.getProperties());
        }

        #region IRegisteredEvent members

        public IDestination Destination
        {
            get { return _destination; }
        }

        public int ChangeCount
        {
            get { return _evt.getChangeSize(); }
        }

        public byte[] Payload
        {
            get { return _evt.getData(); }
            set { _evt.setData(value); }
        }

        public object PrimaryKeyValue
        {
            get { return _evt.getPrimaryKeyValue(); }
        }

        public string PrimaryKeyName
        {
            get { return _evt.getPrimaryKeyName(); }
        }

        public IProperties Properties
        {
            get { return _properties; }
        }

        public string Tag
        {
            get { return _evt.getTag(); }
            set { _evt.setTag(value); }
        }

        public TimeSpan TimeSinceLastCommit
        {
            // The client reports milliseconds since the last change; e.g. 1500 becomes a span of
            // 1.5 seconds.
            get { return TimeSpan.FromMilliseconds(_evt.timeSinceLastChange()); }
        }

        public void CommitChanges()
        {
            _evt.commitChanges();
        }

        public void CommitChanges(bool replace)
        {
            _evt.commitChanges(replace);
        }

        #endregion
    }
}
