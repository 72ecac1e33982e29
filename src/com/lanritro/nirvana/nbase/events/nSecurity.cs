/*
 * Carries a message string under the SECURITY_EXCEPTION type and the given id, written and read
 * after the base fields. An instance from createInstance gets its message only through
 * performRead.
 */
using System;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nSecurity : nSynchronous
    {
        private string myMessage;

        public nSecurity()
        {
        }

        public nSecurity(String message, int id)
            : base(nEventFactory.SECURITY_EXCEPTION, id)
        {
            myMessage = message;
        }

        public override nEvent createInstance()
        {
            return new nSecurity();
        }

        public String getMessage()
        {
            return myMessage;
        }

        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            myMessage = ois.readString();
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            oos.writeString(myMessage);
        }
    }
}
