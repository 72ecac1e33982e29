// Stand-in for the realm server: channel joins, which copy what is published on a source channel
// to a destination channel or queue.
using System.Collections.Generic;
using System.Linq;
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    public partial class RealmServer
    {
        private readonly List<Join> myJoins = new List<Join>();

        // The channels a publish is passing through now, so that joins in a ring stop.
        private readonly HashSet<Channel> myJoinPath = new HashSet<Channel>();

        /// <summary>
        /// The joins that stand with the channel as their source or destination; joins whose
        /// source or destination was deleted are dropped first.
        /// </summary>
        internal IEnumerable<Join> JoinsOf(Channel channel)
        {
            myJoins.RemoveAll(j => FindChannel(j.Source.Id) != j.Source || FindChannel(j.Destination.Id) != j.Destination);
            return myJoins.Where(j => j.Source == channel || j.Destination == channel).ToList();
        }

        /// <summary>
        /// Adds the join; false if the source is already joined to that destination.
        /// </summary>
        internal bool AddJoin(Join join)
        {
            if (JoinsOf(join.Source).Any(j => j.Source == join.Source && j.Destination == join.Destination))
            {
                return false;
            }
            myJoins.Add(join);
            return true;
        }

        internal void DeleteJoin(Channel source, string destination)
        {
            myJoins.RemoveAll(j => j.Source == source && j.Destination.Name == destination);
        }

        /// <summary>
        /// Publishes an event stored on the source channel again on each joined destination whose
        /// selector lets it through, and notes which event it became there.
        /// </summary>
        private void publishToJoins(Channel source, nPublished stored)
        {
            myJoinPath.Add(source);
            try
            {
                foreach (Join join in JoinsOf(source).Where(j => j.Source == source && !myJoinPath.Contains(j.Destination)))
                {
                    if (Selector.Matches(join.Filter, stored))
                    {
                        join.Copies[stored.getEID()] = Publish(join.Destination, stored).getEID();
                        join.LastEid = stored.getEID();
                    }
                }
            }
            finally
            {
                myJoinPath.Remove(source);
            }
        }
    }

    /// <summary>
    /// A join from a source channel to a destination, with its selector and flags, and the event
    /// ids its copies got on the destination by source event id.
    /// </summary>
    internal class Join
    {
        public Join(Channel source, Channel destination, nAddJoin request, Selector filter)
        {
            Source = source;
            Destination = destination;
            Request = request;
            Filter = filter;
        }

        public Channel Source { get; private set; }

        public Channel Destination { get; private set; }

        public nAddJoin Request { get; private set; }

        public Selector Filter { get; private set; }

        public readonly Dictionary<long, long> Copies = new Dictionary<long, long>();

        /// <summary>
        /// The last source event id copied, or -1.
        /// </summary>
        public long LastEid = -1;
    }
}
