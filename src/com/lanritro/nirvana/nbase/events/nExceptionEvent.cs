/*
 * A synchronous reply that carries a numeric exception id and a message. The id passed to the
 * constructor goes to the base along with the EXCEPTION type. After the base fields, the body is
 * the int exception id followed by the message string, and both methods keep that order.
 */
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nExceptionEvent : nSynchronous
    {
        private int myExceptionId;
        private string myMessage;

        public nExceptionEvent()
        {

        }

        public nExceptionEvent(int exceptionId, string message, int id)
            : base(nEventFactory.EXCEPTION, id)
        {
            myMessage = message;
            myExceptionId = exceptionId;
        }

        public override nEvent createInstance()
        {
            return new nExceptionEvent();
        }

        public string getMessage()
        {
            return myMessage;
        }
        public int getExceptionId()
        {
            return myExceptionId;
        }

        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            myExceptionId = ois.readInt();
            myMessage = ois.readString();
        }
        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            oos.writeInt(myExceptionId);
            oos.writeString(myMessage);
        }

    }
}
