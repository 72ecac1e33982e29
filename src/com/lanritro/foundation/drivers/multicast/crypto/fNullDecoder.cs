using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;
namespace com.lanritro.foundation.drivers.multicast.crypto {
    /// <summary>
    /// The null decoder, used when no encoding
    /// is required
    ///
    /// This just returns the buffer passed to it. This
    /// is the default decoder
    /// </summary>
    internal class fNullDecoder : fBufferDecoder {
        /// <summary>
        /// Sets the new key to use
        /// </summary>
        /// <param name="newkey">The new key</param>
        public override void changeKey(byte[] newkey, byte[] cookie) {

        }
        /// <summary>
        /// Decode a buffer from the encrypted counter, returning plain text
        /// </summary>
        /// <param name="bufNo">The id of this buffer</param>
        /// <param name="buffer">The buffer to process</param>
        /// <param name="len">The length of the buffer</param>
        public override byte[] decode(long bufNo, byte[] buffer, int len) {
            // Pass-through decoder: the input array comes back unchanged and len is ignored.
            return buffer;
        }
    }
}
