namespace com.lanritro.foundation.drivers.multicast.crypto
{
    /**
     * fCryptoHelper can be used to generate instances of encoders, decoders and digest
     * objects, all of which are used to encrypt/decrypt or checksum data. These classes
     * can and should be used for their intended function but do not 'have' to be used for the
     * encryption and checksum of multicast data.
     * 
     */
    public class fCryptoHelper
    {
        /**
         * Get an instance of a fBufferDecoder from the supplied name, key and cookie.
         * 
         * @param name
         * @param key
         * @param cookie
         * @return
         */
        public static fBufferDecoder getDecoder(string name, byte[] key, byte[] cookie)
        {
            // Names match exactly and case-sensitively. Any other name yields fNullDecoder, and a
            // null name throws NullReferenceException.
            if (name.Equals("AES"))
            {
                return new fAESDecoder(key, cookie);
            }
            return new fNullDecoder();
        }

        /**
         * Get an instance of a fDigest from the supplied name and passphrase.
         * 
         * @param name
         * @param passphrase
         * @return
         */
        public static fDigest getDigest(string name, byte[] passphrase)
        {
            // Matching works the same way here. An unknown name falls back to fNullDigest, just
            // like "NULL".
            if (name.Equals("SHA"))
            {
                return new fSHA1Digest(passphrase);
            }
            if (name.Equals("MD5"))
            {
                return new fMD5Digest(passphrase);
            }
            if (name.Equals("CRC"))
            {
                return new fCrc32Digest(passphrase);
            }
            if (name.Equals("NULL"))
            {
                return new fNullDigest(passphrase);
            }
            return new fNullDigest(passphrase);
        }

    }
}
