// Stand-in for the realm server: a session's out-of-band multicast messages (event id 121) on
// its connection, both ways.
using System;
using System.IO;
using com.lanritro.foundation.io;

namespace RealmServerStandIn
{
    public partial class ClientConnection
    {
        /// <summary>
        /// Whether the session takes data group events by multicast (its handshake says so).
        /// </summary>
        internal bool TakesMulticast { get; private set; }

        /// <summary>
        /// Reads the rest of an out-of-band message (stream id, command and what the command
        /// carries) and hands it to the realm; a command that cannot be read ends the session.
        /// </summary>
        private void readOutOfBand()
        {
            short streamId = myIn.readShort();
            byte command = myIn.readByte();
            long id = 0;
            byte[] map = null;
            switch (command)
            {
                case MulticastSender.MissedPackets:
                    id = myIn.readLong();
                    map = myIn.readByteArray();
                    break;
                case MulticastSender.ExpectingId:
                case MulticastSender.Ack:
                    id = myIn.readLong();
                    break;
                case MulticastSender.InSync:
                case MulticastSender.OutOfSync:
                case MulticastSender.Ready:
                case MulticastSender.Reset:
                    break;
                default:
                    throw new IOException("Unknown out-of-band multicast command " + command);
            }
            myRealm.MulticastMessage(this, streamId, command, id, map);
        }

        /// <summary>
        /// Sends an out-of-band message about a multicast stream: the id, the stream id, the
        /// command and what <paramref name="payload"/> writes.
        /// </summary>
        internal void sendOutOfBand(short streamId, byte command, Action<fEventOutputStream> payload)
        {
            try
            {
                lock (myOut)
                {
                    myOut.writeInt(MulticastSender.OutOfBandId);
                    myOut.writeShort(streamId);
                    myOut.writeByte(command);
                    payload?.Invoke(myOut);
                    myOut.flush();
                }
            }
            catch (Exception)
            {
                Close();
            }
        }
    }
}
