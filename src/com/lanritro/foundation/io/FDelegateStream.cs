using System.IO;
namespace com.lanritro.foundation.io
{
    /*
		Delegation is the pattern of favoring composition over inheritance we extend a 
		stream using subclassing when required, but also extend chainable streams overriding
        the functions of stream delegating to the encapsulated object.
	 */

    /// <summary>
    /// fDelegateStream implements most of the <code>System.IO.Stream</code>
    /// methods which are then delegated to the encapuslated delegate object.
    /// This class is meant to be overridden for most streaming scenarios we will always require
    /// custom behaviour the objects delegated into still provide all the normal behaviours
    /// </summary>
    public class fDelegateStream : Stream
    {
        /// <summary>
        /// Set once in the constructor and never replaced. Close and Dispose are not forwarded
        /// here.
        /// </summary>
        private Stream delegateStream;

        /// <summary>
        /// fDelegateStream the constructor requires the base stream to delegate to. 
        /// </summary>
        public fDelegateStream(Stream delegateObject)
        {
            delegateStream = delegateObject;
        }

        public override bool CanRead
        {
            get { return delegateStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return delegateStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return delegateStream.CanWrite; }
        }

        public override void Flush()
        {
            delegateStream.Flush();
        }

        public override long Length
        {
            get { return delegateStream.Length; }
        }

        public override long Position
        {
            get
            {
                return delegateStream.Position;
            }
            set
            {
                delegateStream.Position = value;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return delegateStream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return delegateStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            delegateStream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            delegateStream.Write(buffer, offset, count);
        }
    }
}
