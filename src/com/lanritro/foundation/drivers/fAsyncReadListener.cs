/*
 * Notified when read data is ready and when the reader closes.
 */
namespace com.lanritro.foundation.drivers
{
    public interface fAsyncReadListener
    {
        void dataReady();
        void close();
    }
}
