namespace GarnoNia.Nirvana
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Queues plain messages and registered events, then writes them to data groups in one or two
    /// session calls when Execute() runs.
    /// </summary>
    class DataGroupBatch : Batch, IDataGroupBatch
    {
        protected readonly com.lanritro.nirvana.client.nDataGroup[] dataGroups;
        private readonly List<KeyValuePair<IRegisteredEvent, bool>> _registeredEvents = new List<KeyValuePair<IRegisteredEvent, bool>>();

        /// <summary>
        /// Creates a batch that allows you to send a series of messages to a data group.
        /// offers no transactional control.  Suitable for one time snapshots.
        /// </summary>
        /// <param name="session"></param>
        public DataGroupBatch(com.lanritro.nirvana.client.nSession session)
        {
            _session = session;
            // Single-group mode leaves dataGroups null; only the multibatch path reads it.
            isMultiBatch = false;
        }

        /// <summary>
        /// Accepts an unknown set of names.  If any of the names passed are correct, they are included 
        /// in this Batch for delivery when Execute() is called. When using this Batch type, each 
        /// message to be sent via Send() must include a group name that is included in the values passed
        /// at construction.
        /// </summary>
        /// <param name="groups"></param>
        public DataGroupBatch(com.lanritro.nirvana.client.nSession session, string[] groups)
        {
            _session = session;
            isMultiBatch = true;
            var allgroups = _session.getDataGroups();
            // Names with no matching group on the session are dropped, so dataGroups may be
            // shorter than groups, or empty; duplicate names yield duplicate entries.
            dataGroups = groups.Select(groupName => new
                              {
                                  groupName,
                                  datagroup = allgroups.FirstOrDefault(g => g.Name.Equals(groupName))
                              }).Where(b => b.datagroup != null).Select(b => b.datagroup).ToArray();
        }

        #region Overridden base implementations

        /// <summary>
        /// Sends to managed Data Groups collection.  Only works on multibatch types.
        /// </summary>
        /// <param name="message"></param>
        public override void Send(IMessage message)
        {
            if (isMultiBatch)
            {
                // The key stays empty because every message goes to the whole dataGroups set, not
                // to a named group.
                _messages.Add(new KeyValuePair<string, IMessage>(string.Empty, message));
            }
            else
                throw new NotSupportedException("This method is only valid under Multibatch");
        }

        public void Send(IRegisteredEvent re, bool replace)
        {
            // Rejected here so that Execute can look the destination name up among the session's
            // data groups.
            if (re.Destination.Type != DestinationType.DataGroup)
                throw new ArgumentException("This registered event's destination is not valid. Must be DestinationType.DataGroup");
            // The flag travels with the event and is handed to ToConsumeEvent at execute time.
            _registeredEvents.Add(new KeyValuePair<IRegisteredEvent, bool>(re, replace));
        }

        /// <summary>
        /// Delivers all managed messages to their corresponding Data Groups.
        /// </summary>
        /// <param name="waitForResponse"></param>
        public override void Execute(bool waitForResponse)
        {
            // Keyed by name, so a queued name with no matching group throws KeyNotFoundException,
            // and two groups sharing a name make ToDictionary throw.
            var allGroups = _session.getDataGroups().ToDictionary(x => x.Name);
            if (isMultiBatch)
            {
                if (_messages.Count > 0)
                {
                    var layers = _messages.Select(kvp => kvp.Value.ToConsumeEvent()).ToArray();
                    _session.writeDataGroup(layers, dataGroups, waitForResponse);
                    _messages.Clear();
                }
            }
            else
            {
                if (_messages.Count > 0)
                {
                    // Each message key is used as a group name here, so an empty key from the
                    // multibatch Send would fail the lookup.
                    var messageList = _messages.Select(kvp => new { kvp, datagroup = allGroups[kvp.Key] })
                           .Select(mf => new { mf, evt = mf.kvp.Value.ToConsumeEvent() })
                           .Select(b => new { b.evt, b.mf.datagroup });
                    // Keyed by event, so two equal events would throw ArgumentException from
                    // ToDictionary.
                    var consumes = messageList.ToDictionary(x => x.evt, x => x.datagroup);
                    _session.writeDataGroup(consumes, waitForResponse, false);
                    _messages.Clear();
                }
            }

            // Registered events are written after, and separately from, plain messages, with the
            // final argument set to true instead of false.
            if (_registeredEvents.Count > 0)
            {
                var messageList = _registeredEvents.Select(kvp => new {kvp, re = kvp.Key}).Select(mg => new {mg, datagroup = allGroups[mg.re.Destination.Name]})
                       .Select(mh => new { mh, evt = MessageEx.ToConsumeEvent(mh.mg.kvp.Key, mh.mg.kvp.Value) })
                       .Select(b => new { b.evt, b.mh.datagroup });
                var consumes = messageList.ToDictionary(x => x.evt, x => x.datagroup);
                _session.writeDataGroup(consumes, waitForResponse, true);
                // Cleared only after the write returns; if the write throws, the queue keeps its
                // events for another Execute.
                _registeredEvents.Clear();
            }
        }

        #endregion 
    }
}
