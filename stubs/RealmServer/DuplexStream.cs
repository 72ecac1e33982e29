// Stand-in for the realm server: joins the two one-way streams of a transport (HTTP, shared
// memory) into the one stream that a session reads and writes.
using System;
using System.IO;

namespace RealmServerStandIn
{
    /// <summary>
    /// Reads from one stream and writes to another; disposing it disposes both and then runs
    /// the transport's own clean-up.
    /// </summary>
    internal class DuplexStream : Stream
    {
        private readonly Stream myIn;
        private readonly Stream myOut;
        private readonly Action myOnClose;

        public DuplexStream(Stream input, Stream output, Action onClose)
        {
            myIn = input;
            myOut = output;
            myOnClose = onClose;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return myIn.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            myOut.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            myOut.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    myOut.Dispose();
                }
                catch (IOException)
                {
                    // The other side has gone already.
                }
                myIn.Dispose();
                myOnClose();
            }
            base.Dispose(disposing);
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
