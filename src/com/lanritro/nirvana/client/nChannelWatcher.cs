/*
 * An event listener that is also told of purges over an event id range and a filter.
 */
namespace com.lanritro.nirvana.client
{
    public interface nChannelWatcher : nEventListener
    {
        void purge(long startEID, long endEID, string filter);
    }
}
