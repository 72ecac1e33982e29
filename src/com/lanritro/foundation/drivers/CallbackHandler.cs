/*
 * Handles an HttpWebResponse that is passed to it.
 */
using System.Net;

namespace com.lanritro.foundation.drivers
{
    public interface CallbackHandler
    {
        void HandleResponse(HttpWebResponse response);
    }
}
