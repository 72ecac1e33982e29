// Stand-in for the realm server: a data group held in memory, its members and its conflation.
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using com.lanritro.foundation.fbase;
using com.lanritro.nirvana.nbase.events;
using BaseDataGroup = com.lanritro.nirvana.nbase.nDataGroup;
using BaseDataStream = com.lanritro.nirvana.nbase.nDataStream;

namespace RealmServerStandIn
{
    /// <summary>
    /// A data group: its child groups, the data streams (by stream id) and publishers it holds,
    /// and its conflation (an interval, merge or drop) with the events held back per session.
    /// </summary>
    internal class DataGroup
    {
        private static readonly FieldInfo sName = typeof(BaseDataStream)
            .GetField("myName", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo sId = typeof(BaseDataGroup)
            .GetField("myID", BindingFlags.Instance | BindingFlags.NonPublic);

        private readonly Dictionary<ClientConnection, nPublished> myPending = new Dictionary<ClientConnection, nPublished>();
        private Timer myTimer;

        public DataGroup(string name, long id)
        {
            Name = name;
            Id = id;
        }

        public string Name { get; private set; }

        public long Id { get; private set; }

        public readonly List<DataGroup> Groups = new List<DataGroup>();

        public readonly List<string> Streams = new List<string>();

        public readonly List<string> Publishers = new List<string>();

        /// <summary>
        /// The conflation interval in ms; 0 or less: no conflation.
        /// </summary>
        public long Interval { get; set; }

        /// <summary>
        /// Conflation merges the properties of the events held back (else only the last is kept).
        /// </summary>
        public bool Merge { get; set; }

        public int Priority { get; set; }

        public bool Multicast { get; set; }

        /// <summary>
        /// Whether the group is this one or lies below it.
        /// </summary>
        public bool Holds(DataGroup group)
        {
            return group == this || Groups.Exists(g => g.Holds(group));
        }

        /// <summary>
        /// The streams of this group and of the groups below it, each once.
        /// </summary>
        public HashSet<string> AllStreams()
        {
            HashSet<string> all = new HashSet<string>(Streams);
            foreach (DataGroup group in Groups)
            {
                all.UnionWith(group.AllStreams());
            }
            return all;
        }

        /// <summary>
        /// The group as the client reads it, with its child groups, streams (subjects from
        /// <paramref name="subjects"/>), publishers and conflation.
        /// </summary>
        public BaseDataGroup Snapshot(IDictionary<string, ClientConnection> subjects)
        {
            BaseDataGroup group = new BaseDataGroup();
            sName.SetValue(group, Name);
            sId.SetValue(group, Id);
            foreach (DataGroup child in Groups)
            {
                group.addStream(child.Snapshot(subjects));
            }
            foreach (string stream in Streams)
            {
                ClientConnection session;
                group.addStream(new BaseDataStream(stream, subjects.TryGetValue(stream, out session) ? session.SubjectName : null));
            }
            foreach (string publisher in Publishers)
            {
                group.addPublisher(publisher);
            }
            group.setConflationInterval(Interval);
            group.setMergeEvents(Merge);
            group.setPriority(Priority);
            group.setEnableMulticast(Multicast);
            return group;
        }

        /// <summary>
        /// Holds an event for the session until the interval ends: with merge, its properties go
        /// over those of the event held; else it takes the held event's place.
        /// </summary>
        public void Conflate(ClientConnection session, nPublished evt, object realmLock)
        {
            nPublished held;
            if (Merge && myPending.TryGetValue(session, out held) && held.getDictionary() != null)
            {
                fEventDictionary merged = new fEventDictionary();
                merged.copy(held.getDictionary());
                if (evt.getDictionary() != null)
                {
                    merged.merge(evt.getDictionary(), true);
                }
                evt.setDictionary(merged);
            }
            myPending[session] = evt;
            if (myTimer == null)
            {
                myTimer = new Timer(_ => flush(realmLock), null, Interval, Interval);
            }
        }

        private void flush(object realmLock)
        {
            lock (realmLock)
            {
                foreach (KeyValuePair<ClientConnection, nPublished> held in myPending)
                {
                    held.Key.send(held.Value);
                }
                myPending.Clear();
            }
        }

        /// <summary>
        /// Drops what is held for a session that has gone.
        /// </summary>
        public void Forget(ClientConnection session)
        {
            myPending.Remove(session);
        }

        /// <summary>
        /// Stops the conflation timer of a deleted group; what it held is dropped.
        /// </summary>
        public void Close()
        {
            if (myTimer != null)
            {
                myTimer.Dispose();
            }
            myPending.Clear();
        }
    }
}
