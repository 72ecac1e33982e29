/*
 * Holds a pending key change: the value at which it applies, the new key bytes, and a cookie, with
 * the cookie as a public writable field.
 */
namespace com.lanritro.foundation.drivers.multicast.client
{
    class changeKeyInfo
    {
        private readonly long myChangekeyAt;
        private readonly byte[] myNewKey;
        public byte[] cookie;

        public changeKeyInfo(long changeKeyAt, byte[] newKey, byte[] aCookie)
        {
            myChangekeyAt = changeKeyAt;
            myNewKey = newKey;
            cookie = aCookie;
        }

        public long getMyChangekeyAt()
        {
            return myChangekeyAt;
        }

        public byte[] getMyNewKey()
        {
            return myNewKey;
        }
    }

}
