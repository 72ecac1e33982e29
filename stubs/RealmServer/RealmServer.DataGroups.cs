// Stand-in for the realm server: the realm's data groups and data streams, and delivery to them.
using System.Collections.Generic;
using System.Linq;
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    public partial class RealmServer
    {
        /// <summary>
        /// The id of the default (root) data group, which holds every data stream.
        /// </summary>
        internal const long RootGroupId = 1;

        private readonly Dictionary<string, DataGroup> myDataGroups = new Dictionary<string, DataGroup>();
        private readonly Dictionary<string, ClientConnection> myDataStreams = new Dictionary<string, ClientConnection>();
        private DataGroup myRootGroup;

        internal DataGroup RootGroup
        {
            get { return myRootGroup ?? (myRootGroup = new DataGroup(RealmName, RootGroupId)); }
        }

        /// <summary>
        /// The data groups made by clients (not the root), in the order they were made.
        /// </summary>
        internal IEnumerable<DataGroup> DataGroups
        {
            get { return myDataGroups.Values.OrderBy(g => g.Id); }
        }

        /// <summary>
        /// The sessions with a data stream, by stream id.
        /// </summary>
        internal IDictionary<string, ClientConnection> DataStreams
        {
            get { return myDataStreams; }
        }

        /// <summary>
        /// The group with this name (the root's name gives the root), or null.
        /// </summary>
        internal DataGroup FindDataGroup(string name)
        {
            DataGroup group;
            if (name != null && myDataGroups.TryGetValue(name, out group))
            {
                return group;
            }
            return name == RootGroup.Name ? RootGroup : null;
        }

        internal DataGroup FindDataGroup(long id)
        {
            return id == RootGroupId ? RootGroup : myDataGroups.Values.FirstOrDefault(g => g.Id == id);
        }

        /// <summary>
        /// Makes a data group with a new id from the channels' id space.
        /// </summary>
        internal DataGroup CreateDataGroup(string name)
        {
            DataGroup group = new DataGroup(name, NextUniqueId());
            myDataGroups.Add(name, group);
            return group;
        }

        /// <summary>
        /// Deletes a group: it leaves the groups that held it and its conflation stops.
        /// </summary>
        internal void DeleteDataGroup(DataGroup group)
        {
            myDataGroups.Remove(group.Name);
            foreach (DataGroup parent in myDataGroups.Values)
            {
                parent.Groups.Remove(group);
            }
            group.Close();
        }

        /// <summary>
        /// A session's data stream joins the root group; the sessions that watch data groups are
        /// told.
        /// </summary>
        internal void StreamJoined(ClientConnection session, string streamId)
        {
            lock (Lock)
            {
                myDataStreams[streamId] = session;
                if (!RootGroup.Streams.Contains(streamId))
                {
                    RootGroup.Streams.Add(streamId);
                }
                NotifyDataGroupWatchers(null, new nStreamStatusUpdate(nStreamStatusUpdate.sStreamAdded, 0, streamId, session.SubjectName));
            }
        }

        /// <summary>
        /// Sends a data group notice to every session that watches data groups, and to the session
        /// whose request caused it (if any).
        /// </summary>
        internal void NotifyDataGroupWatchers(ClientConnection cause, nStreamStatusUpdate notice)
        {
            foreach (ClientConnection session in Sessions)
            {
                if (session.WatchesDataGroups || session == cause)
                {
                    session.send(notice);
                }
            }
        }

        /// <summary>
        /// Delivers a data stream publish: each event (or event i to target i, when not published
        /// to all) goes to the named streams under the root group's id, or to every stream in each
        /// group and the groups below it, once each, under that group's id. A group with
        /// publishers takes events from those subjects only.
        /// </summary>
        internal void PublishToDataStreams(ClientConnection sender, nDataStreamPublish request)
        {
            nPublished[] events = request.getEvents() ?? new[] { request.getEvent() };
            int targets = request.isStreams() ? request.getStreams().Length : request.getGroups().Length;
            for (int t = 0; t < targets; t++)
            {
                IEnumerable<nPublished> toSend = request.publishToAllGroups() ? events : events.Skip(t).Take(1);
                if (request.isStreams())
                {
                    ClientConnection session;
                    if (myDataStreams.TryGetValue(request.getStreams()[t], out session))
                    {
                        foreach (nPublished evt in toSend)
                        {
                            deliver(session, RootGroup, evt);
                        }
                    }
                    continue;
                }
                DataGroup group = FindDataGroup(request.getGroups()[t]);
                if (group == null || (group.Publishers.Count > 0 && !group.Publishers.Contains(sender.SubjectName)))
                {
                    continue;
                }
                multicast(group, toSend);
                foreach (string stream in group.AllStreams())
                {
                    ClientConnection session;
                    if (myDataStreams.TryGetValue(stream, out session) && !multicastsTo(group, session))
                    {
                        foreach (nPublished evt in toSend)
                        {
                            deliver(session, group, evt);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends one event to a session's data stream under the group's id: the session is first
        /// told the group's name for its id (the root's id needs none); a conflated group holds
        /// the event back until its interval ends. A registered event that merges is a delta.
        /// </summary>
        private void deliver(ClientConnection session, DataGroup group, nPublished evt)
        {
            nPublished copy = new nPublished(evt);
            copy.setHeader(evt.getHeader());
            copy.setChannelAttributesId(group.Id);
            MarkDelta(copy);
            if (group.Id != RootGroupId && session.MappedGroups.Add(group.Id))
            {
                session.send(new nStreamStatusUpdate(new[] { group.Id }, new[] { group.Name }));
            }
            if (group.Interval > 0)
            {
                group.Conflate(session, copy, Lock);
            }
            else
            {
                session.send(copy);
            }
        }

        /// <summary>
        /// A registered event committed to be merged reaches subscribers as a delta (its changed
        /// properties); one committed with replace is the whole event.
        /// </summary>
        internal static void MarkDelta(nPublished evt)
        {
            if (evt.getHeader() != null && evt.getHeader().isRegistered())
            {
                evt.getHeader().setDelta(evt.getHeader().isAllowedMerge());
            }
        }

        /// <summary>
        /// Drops a gone session's data stream from every group; the watching sessions are told
        /// that the realm removed it.
        /// </summary>
        private void dataStreamLeft(ClientConnection session)
        {
            foreach (DataGroup group in myDataGroups.Values)
            {
                group.Forget(session);
            }
            ClientConnection holder;
            if (session.DataStreamId == null || !myDataStreams.TryGetValue(session.DataStreamId, out holder) || holder != session)
            {
                return;
            }
            myDataStreams.Remove(session.DataStreamId);
            RootGroup.Streams.Remove(session.DataStreamId);
            foreach (DataGroup group in myDataGroups.Values)
            {
                group.Streams.Remove(session.DataStreamId);
            }
            nStreamStatusUpdate removed = new nStreamStatusUpdate(nStreamStatusUpdate.sStreamDeleted, 0, session.DataStreamId, session.SubjectName);
            removed.setServerInduced(true);
            NotifyDataGroupWatchers(null, removed);
        }
    }
}
