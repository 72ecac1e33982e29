/*
 * Durable attributes whose setPersistent(false) throws nIllegalArgumentException, while
 * setPersistent(true) returns without storing anything or calling the base implementation.
 */
using System;

namespace com.lanritro.nirvana.client
{
    class nSharedDurableAttributes : nDurableAttributes
    {
        internal nSharedDurableAttributes(nDurableType type, String name) : base(type, name)
        {
            // No-op
        }

        public override void setPersistent(bool persistent)
        {
            if (!persistent)
            {
                throw new nIllegalArgumentException("Serial durables must always be persistent. Can not be set to non-persistent.");
            }
        }
    }
}
