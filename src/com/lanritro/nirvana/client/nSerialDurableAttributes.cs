/*
 * Durable attributes that refuse non-persistence: setPersistent(false) throws, while
 * setPersistent(true) returns without storing anything or calling the base.
 */
using System;

namespace com.lanritro.nirvana.client
{
    class nSerialDurableAttributes : nDurableAttributes
    {
        internal nSerialDurableAttributes(nDurableType type, String name) : base(type, name)
        {
            // No-op
        }

        public override void setPersistent(bool persistent)
        {
            if (!persistent) {
                throw new nIllegalArgumentException("Serial durables must always be persistent. Can not be set to non-persistent.");
            }
        }
    }
}
