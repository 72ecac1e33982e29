/*
 * The durable kind made for objects that are neither shared nor serial; it adds nothing to its
 * base class.
 */
using com.lanritro.nirvana.nbase;

namespace com.lanritro.nirvana.client
{
    public class nExclusiveDurable : nBaseTopicDurable
    {
		internal nExclusiveDurable(nChannelImpl channel, string name, long id, long eid, bool persistent, bool clusterWide) : base(channel, name, id, eid, persistent, clusterWide){
		}
	}
}
