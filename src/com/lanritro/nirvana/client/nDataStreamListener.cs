/*
 * Receives the consume events delivered to a data stream.
 */
namespace com.lanritro.nirvana.client
{
    public interface nDataStreamListener
    {
        void onMessage(nConsumeEvent evt);
    }
}
