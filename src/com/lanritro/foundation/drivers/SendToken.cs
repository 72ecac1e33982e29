/*
 * Per-send state kept as the UserToken of fSocket's send arguments: the send callback sets
 * SendComplete and the sender waits on it, while LastOperation records Send or Resend.
 */
using System;

namespace com.lanritro.foundation.drivers
{
    public class SendToken
    {
        public const int Send = 0;
        public const int Resend = 1;
        private Boolean sendComplete = false;
        private int lastOperation = Send;
        public Boolean SendComplete
        {
            get { return sendComplete; }
            set { sendComplete = value; }
        }

        public int LastOperation
        {
            get { return lastOperation; }
            set { lastOperation = value; }
        }


    }
}
