/*
 * Lets an object write itself to an event stream and read itself back, with the fields in the same
 * order.
 */
using com.lanritro.foundation.io;

namespace com.lanritro.foundation.fbase
{
    public interface fExternalable
    {
        void writeExternal(fEventOutputStream eventOutputStream);

        void readExternal(fEventInputStream eventInputStream);
    }
}
