// Stand-in for the realm server: data groups made with multicast enabled send their events by
// multicast to the member sessions that take it, when the realm is given a multicast group.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    public partial class RealmServer
    {
        private readonly Dictionary<long, MulticastSender> mySenders = new Dictionary<long, MulticastSender>();
        private int myMulticastPorts;
        private short myLastStreamId;

        /// <summary>
        /// The multicast address and first port for multicast data groups (each group takes the
        /// next port from this one up); null, the default: those groups are served over the
        /// sessions' connections like the others.
        /// </summary>
        public IPEndPoint MulticastGroup { get; set; }

        /// <summary>
        /// Brings the multicast streams in line with the data groups (under the lock): a stream
        /// for each multicast group (without conflation), closed with its group; the sessions
        /// whose data stream lies in the group and who take multicast are its members.
        /// </summary>
        internal void SyncMulticast()
        {
            foreach (MulticastSender sender in mySenders.Values.ToList())
            {
                DataGroup group = FindDataGroup(sender.GroupId);
                if (group == null || !multicasts(group))
                {
                    foreach (ClientConnection member in sender.Members.ToList())
                    {
                        sender.Leave(member, true);
                    }
                    sender.Close();
                    mySenders.Remove(sender.GroupId);
                }
            }
            foreach (DataGroup group in myDataGroups.Values.Where(multicasts))
            {
                MulticastSender sender;
                if (!mySenders.TryGetValue(group.Id, out sender))
                {
                    sender = new MulticastSender(group.Id, new IPEndPoint(MulticastGroup.Address, MulticastGroup.Port + myMulticastPorts++), Lock);
                    mySenders.Add(group.Id, sender);
                }
                HashSet<ClientConnection> members = new HashSet<ClientConnection>(group.AllStreams()
                    .Where(myDataStreams.ContainsKey).Select(s => myDataStreams[s]).Where(s => s.TakesMulticast));
                foreach (ClientConnection gone in sender.Members.Where(s => !members.Contains(s)).ToList())
                {
                    sender.Leave(gone, true);
                }
                foreach (ClientConnection session in members.Where(s => !sender.Members.Contains(s)))
                {
                    if (session.MappedGroups.Add(group.Id))
                    {
                        session.send(new nStreamStatusUpdate(new[] { group.Id }, new[] { group.Name }));
                    }
                    sender.Join(session, ++myLastStreamId);
                }
            }
        }

        private bool multicasts(DataGroup group)
        {
            return MulticastGroup != null && group.Multicast && group.Interval <= 0;
        }

        /// <summary>
        /// Sends events published to a group by its multicast stream, if it has one.
        /// </summary>
        private void multicast(DataGroup group, IEnumerable<nPublished> events)
        {
            MulticastSender sender;
            if (!mySenders.TryGetValue(group.Id, out sender))
            {
                return;
            }
            foreach (nPublished evt in events)
            {
                nPublished copy = new nPublished(evt);
                copy.setHeader(evt.getHeader());
                copy.setChannelAttributesId(group.Id);
                MarkDelta(copy);
                sender.Publish(copy);
            }
        }

        /// <summary>
        /// Whether the session takes the group's events by multicast.
        /// </summary>
        private bool multicastsTo(DataGroup group, ClientConnection session)
        {
            MulticastSender sender;
            return mySenders.TryGetValue(group.Id, out sender) && sender.Members.Contains(session);
        }

        /// <summary>
        /// An out-of-band multicast message from a session, for the stream it names.
        /// </summary>
        internal void MulticastMessage(ClientConnection session, short streamId, byte command, long id, byte[] map)
        {
            lock (Lock)
            {
                foreach (MulticastSender sender in mySenders.Values.ToList())
                {
                    if (sender.Handle(session, streamId, command, id, map))
                    {
                        return;
                    }
                }
            }
        }

        private void multicastLeft(ClientConnection session)
        {
            foreach (MulticastSender sender in mySenders.Values)
            {
                sender.Leave(session, false);
            }
        }

        private void stopMulticast()
        {
            lock (Lock)
            {
                foreach (MulticastSender sender in mySenders.Values)
                {
                    sender.Close();
                }
                mySenders.Clear();
            }
        }
    }
}
