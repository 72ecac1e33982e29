namespace com.lanritro.foundation.drivers.multicast.crypto
{
    /**
     * fBufferDecoder provides access to the data decoders used to decode encrypted data. This class
     * is both an abstract base class and a Factory for creating instances. To create an instance see
     * the static functions provided in this class.
     *
     * @see #fBufferDecoder.getDecoder(String, byte[], byte[])
     * @since 4.0
     * @version rv1.0
     */
    public abstract class fBufferDecoder : fCryptoHelper
    {

        /**
         * Update the current encryption key. It is important that the surrounding layers handle the
         * switching of data encryption at the correct point in the stream.
         *
         * @param newkey the new encrytion key to use
         * @param cookie the random cookie sent with the new key
         *
         */

        public abstract void changeKey(byte[] newkey, byte[] cookie);

        /**
         * Decypher the supplied buffer of data using the current key
         *
         * @param bufNo the buffer number associated with this data block
         * @param buffer the data to decode
         * @param len the length of data to decode
         * @return a byte array containing the decoded block of data
         */

        public abstract byte[] decode(long bufNo, byte[] buffer, int len);

    }
}
