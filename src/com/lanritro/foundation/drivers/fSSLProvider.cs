/*
 * Adds SSL to a socket: SetupSSL attaches it, and callbacks handle connection open, incoming and
 * outgoing data, and reads of at most maxSize bytes, with the number of bytes returned through
 * written.
 */
namespace com.lanritro.foundation.drivers
{
    public interface fSSLProvider
    {
        void SetupSSL(fSocket socket);
        void SecureClientOpenConnectionCB(object sender);
        void SecureClientOnDataCB(object sender, byte[] buffer);
        void SecureClientSendCB(object sender, byte[] buffer);
        void SecureClientSend(byte[] buf, int offset, int length);
        void DataAvailable();
        void SecureClientReceiveCB(object sender, ref byte[] buffer, int maxSize, out int written);
    }
}
