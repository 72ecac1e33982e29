/*
 * An indexed durable that sets the inherited shared flag when constructed; all other behaviour
 * comes from nIndexedDurable.
 */
namespace com.lanritro.nirvana.client
{
    public class nSharedDurable : nIndexedDurable
    {
        internal nSharedDurable(nChannelImpl channel, string name, long id, long eid, bool persistent, bool clusterWide, long length, string selector) : base(channel, name, id, eid, persistent, clusterWide, length, selector)
        {
            shared = true;
        }
    }
}
