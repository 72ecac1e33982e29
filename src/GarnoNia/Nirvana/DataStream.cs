/*
 * Wraps a client data stream together with its owning session. It exposes the stream's name and
 * subject and sends messages to it through that session.
 */
namespace GarnoNia.Nirvana
{
    using com.lanritro.nirvana.client;

    class DataStream : IDataStream
    {
        internal readonly nDataStream _stream;
        /// <summary>The session to which this object belongs.</summary>  
        private readonly nSession _session;

        internal DataStream(nDataStream stream, nSession session)
        {      
            _stream = stream;
            _session = session;
        }

        public string Name
        {
            get { return _stream.Name; }
        }

        public string Subject
        {
            get { return _stream.Subject; }
        }

        public override string ToString()
        {
            // Joins the subject and the name with a hyphen, for example "orders" and "s1" give
            // "orders-s1".
            return string.Format("{0}-{1}", Subject, Name);
        }

        /// <summary>
        /// The message is converted to a consume event, and waitForResponse is passed straight to
        /// writeDataStream.
        /// </summary>
        public void Send(IMessage message, bool waitForResponse)
        {
            var evt = message.ToConsumeEvent();

            _session.writeDataStream(evt, _stream, waitForResponse);

        }
    }
}
