/*
 * Defines the framing shared by both ends of the SASL exchange: the protocol name, the status
 * bytes, and optional byte-array messages over event streams.
 */
namespace com.lanritro.foundation.security.sasl
{
    using fEventInputStream = com.lanritro.foundation.io.fEventInputStream;
    using fEventOutputStream = com.lanritro.foundation.io.fEventOutputStream;

    class Message
    {
        public const string PROTONAME = "NirvanaSASL";

        protected readonly fEventInputStream eis;
        protected readonly fEventOutputStream eos;

        public const byte STATUS_MORE = 1;
        public const byte STATUS_PASS = 2;
        public const byte STATUS_FAIL = 3;
        public const byte STATUS_REDIRECT_NOAUTH = 4;

        public Message(fEventInputStream eis, fEventOutputStream eos)
        {
            this.eis = eis;
            this.eos = eos;
        }

        /// <summary>
        /// A message is a boolean presence flag, followed by a byte array only when the flag is
        /// true, so null and an empty array travel differently; readMessage reverses write.
        /// </summary>
        public byte[] readMessage()
        {
            bool msgnotnull = eis.readBoolean();
            if (!msgnotnull)
            {
                return null;
            }
            return eis.readByteArray();
        }


        protected void write(byte[] msg)
        {
            eos.writeBoolean(msg != null);
            if (msg != null)
            {
                eos.writeByteArray(msg);
            }
        }

        /// <summary>
        /// Empty but non-null, so it is sent as present with no bytes.
        /// </summary>
        public static readonly byte[] NULLMSG = new byte[0];
    }

}
