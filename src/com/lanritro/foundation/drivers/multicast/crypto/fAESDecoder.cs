using System.Security.Cryptography;

namespace com.lanritro.foundation.drivers.multicast.crypto
{
    /**
     * The AESDecoder is used for decrypting 128bit AES encoded data
     *
     * rv1.0
     *
     */
    public class fAESDecoder : fBufferDecoder
    {

        private SymmetricAlgorithm myCipher;
        private ICryptoTransform myDecryptor;

        /**
         * Construct a fAESDecoder with the supplied key and cookie. Both the key
         * and cookie must be exactly 128 bits (16 bytes)
         *
         * @param key the key to decodce data
         * @param cookie a cookie used to init the decoder
         *
         */

        public fAESDecoder(byte[] key, byte[] cookie)
        {
            changeKey(key, cookie);
        }

        /**
         * Allow the decyption to begin a new key cycle. This can only be called on the session
         * refresh boundary.
         *
         * @param newkey array of 128 pseudo random bytes
         *
         */

        public sealed override void changeKey(byte[] key, byte[] cookie)
        {
            byte[] iv = new byte[16];
            for (int i = 0; i < cookie.Length; i++)
            {
                iv[i % iv.Length] ^= cookie[i];
            }

            myCipher = new RijndaelManaged();
            myCipher.Mode = CipherMode.CBC;
            myCipher.Padding = PaddingMode.PKCS7;
            myDecryptor = myCipher.CreateDecryptor(key, iv);
        }

        /**
         * Decode a block of data using the AES algorithm
         *
         * @param bufNo the buffer number associated with this buffer
         * @param buffer the data buffer
         * @return the data encoded as a byte array
         */

        public override byte[] decode(long bufNo, byte[] buffer, int len)
        {
            return myDecryptor.TransformFinalBlock(buffer, 0, len);
        }
    }
}
