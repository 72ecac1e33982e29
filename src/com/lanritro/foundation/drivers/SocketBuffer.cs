using com.lanritro.foundation.io;
namespace com.lanritro.foundation.drivers
{
    /// <summary>
    /// The receive buffer of an asynchronous socket and the offset up to which it holds data.
    /// </summary>
    internal class SocketBuffer
    {
        public SocketBuffer()
        {
            Buffer = new byte[fConnectionSettings.recvSocketBufferSize];
        }

        public byte[] Buffer { get; set; }

        public int Offset { get; set; }
    }
}
