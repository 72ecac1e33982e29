/*
 * Receives client exceptions that are raised asynchronously.
 */
namespace com.lanritro.nirvana.client
{
    public interface nAsyncExceptionListener
    {
        void handleException(nBaseClientException ex);
    }
}
