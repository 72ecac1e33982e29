/*
 * Handles a server extension event given as an id, raw bytes and event properties.
 */
namespace com.lanritro.nirvana.client
{
    public interface nServerExtensionCallback
    {
        void handleEvent(long id, byte[] data, nEventProperties props);
    }
}
