// Stand-in for the realm server: one multicast data group's stream of multicast buffers, and
// the out-of-band messages about it with each member session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using com.lanritro.foundation.drivers.configuration;
using com.lanritro.foundation.drivers.multicast;
using com.lanritro.foundation.drivers.multicast.crypto;
using com.lanritro.foundation.io;
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    /// <summary>
    /// Sends a data group's events as numbered multicast buffers (id, encrypted data, CRC over
    /// both with the session cookie) from 127.0.0.1 to the group's address and port. A member
    /// session is told the stream (nMulticastDetails add); once it is ready it is sent the
    /// cookie and key, the buffers it has missed and an in-sync buffer, over its connection;
    /// until it says it is in sync, new buffers are held back so that none reaches it ahead
    /// of those. Missed buffers that a member asks for are sent again over its connection; a
    /// keep-alive buffer tells the members the last id sent.
    /// </summary>
    internal class MulticastSender
    {
        /// <summary>
        /// The out-of-band event id and commands, as the client reads and writes them.
        /// </summary>
        internal const int OutOfBandId = 121;
        internal const byte Retransmitted = 1, MissedPackets = 2, InSync = 3, OutOfSync = 4, Ready = 5, Reset = 6,
            ChangeKey = 7, SessionCookie = 8, ExpectingId = 9, RecoveryComplete = 10, Ack = 11;

        /// <summary>
        /// Starts each event in the stream: a client locks onto the stream at the first one; once
        /// locked, it reads it as an empty event (id 8 and four bytes).
        /// </summary>
        private static readonly byte[] sMarker = { 8, 255, 0, 255, 0 };
        private static readonly FieldInfo sCommand = typeof(nMulticastDetails)
            .GetField("myCommand", BindingFlags.Instance | BindingFlags.NonPublic);

        private class Member
        {
            public short StreamId;
            public long FirstBuffer;
            public DateTime? JoiningSince;
        }

        private readonly object myLock;
        private readonly IPEndPoint myGroup;
        private readonly Socket mySocket;
        private readonly Timer myKeepAlive;
        private readonly byte[] myCookie;
        private readonly byte[] myKey;
        private readonly byte[] myIv;
        private readonly Aes myAes;
        private readonly fDigest myDigest;
        private readonly List<fBuffer> myBuffers = new List<fBuffer>();
        private readonly Dictionary<ClientConnection, Member> myMembers = new Dictionary<ClientConnection, Member>();
        private long myNextId;
        private long myLastSent = -1;
        private long myNextEid;
        private bool isClosed;

        /// <param name="realmLock">the realm's lock, which guards this sender too</param>
        public MulticastSender(long groupId, IPEndPoint group, object realmLock)
        {
            GroupId = groupId;
            myGroup = group;
            myLock = realmLock;
            Config = new fMulticastConfig("multicast", IPAddress.Loopback.ToString(), group.Port);
            Config.setMulticastAddress(group.Address.ToString());
            Config.setActivePort(group.Port);
            Config.setMode(fMulticastConfig.sNackMode);
            Config.setSignatureType(fMulticastConfig.sCRC32Signature);
            Config.setsEncryptionLevel(fMulticastConfig.sAES_128);
            Config.setMulticastUse(fMulticastConfig.sDataGroupUse);
            Config.setKeepAliveTime(250);
            Config.setClientEstablishmentTimeout(5000);
            Config.setAdapterBufferSize(1 << 20);
            Config.setTTL(0);
            myCookie = RandomNumberGenerator.GetBytes(Config.getUniqueSessionIdSize());
            myDigest = fCryptoHelper.getDigest(fMulticastConfig.sDigestNames[Config.getSignatureType()], myCookie);
            myKey = RandomNumberGenerator.GetBytes(fMulticastConfig.sEncryptionLevel[Config.getEncryptionLevel()] / 8);
            myIv = new byte[16];
            for (int i = 0; i < myCookie.Length; i++)
            {
                myIv[i % myIv.Length] ^= myCookie[i];
            }
            if (myKey.Length > 0)
            {
                myAes = Aes.Create();
                myAes.Key = myKey;
            }
            mySocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            mySocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            mySocket.Bind(new IPEndPoint(IPAddress.Parse(Config.getBindingAdapter()), Config.getActivePort()));
            mySocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
            mySocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, Config.getTTL());
            myKeepAlive = new Timer(_ => keepAlive(), null, Config.getKeepAliveTime(), Config.getKeepAliveTime());
        }

        public long GroupId { get; private set; }

        /// <summary>
        /// The stream as the members are told it: address, port, sender, mode, signature and
        /// encryption.
        /// </summary>
        public fMulticastConfig Config { get; private set; }

        public ICollection<ClientConnection> Members
        {
            get { return myMembers.Keys; }
        }

        /// <summary>
        /// Tells a session of the stream under a stream id of its own.
        /// </summary>
        public void Join(ClientConnection session, short streamId)
        {
            myMembers[session] = new Member { StreamId = streamId, FirstBuffer = myNextId };
            nMulticastDetails add = details(streamId, nMulticastDetails.sAdd);
            add.setConfig(Config);
            session.send(add);
        }

        /// <summary>
        /// Forgets a session; one still connected is told to drop the stream.
        /// </summary>
        public void Leave(ClientConnection session, bool tell)
        {
            Member member;
            if (myMembers.Remove(session, out member) && tell)
            {
                session.send(details(member.StreamId, nMulticastDetails.sDelete));
            }
            flushUnlessJoining();
        }

        /// <summary>
        /// Sends a data group event (with the next event id of this stream) to every member.
        /// </summary>
        public void Publish(nPublished evt)
        {
            evt.setEID(myNextEid++);
            send(evt);
        }

        /// <summary>
        /// An out-of-band message from a member about its stream.
        /// </summary>
        public bool Handle(ClientConnection session, short streamId, byte command, long id, byte[] map)
        {
            Member member;
            if (!myMembers.TryGetValue(session, out member) || member.StreamId != streamId)
            {
                return false;
            }
            switch (command)
            {
                case Ready:
                    member.JoiningSince = DateTime.UtcNow;
                    session.sendOutOfBand(streamId, SessionCookie, o =>
                    {
                        o.writeByteArray(myCookie);
                        o.writeString(fMulticastConfig.sDigestNames[Config.getSignatureType()]);
                    });
                    session.sendOutOfBand(streamId, ChangeKey, o =>
                    {
                        o.writeLong(0);
                        o.writeByteArray(myKey);
                    });
                    // The in-sync details, as the stream's next buffer, let the session deliver
                    // what it has held back; the member gets it and those it missed at once.
                    send(details(streamId, nMulticastDetails.sInsync));
                    resend(session, streamId, b => b.getId() >= member.FirstBuffer);
                    break;
                case InSync:
                    member.JoiningSince = null;
                    flushUnlessJoining();
                    break;
                case MissedPackets:
                case ExpectingId:
                    resend(session, streamId, b => b.getId() >= id && missing(map, b.getId() - id));
                    session.sendOutOfBand(streamId, RecoveryComplete, null);
                    break;
                case Reset:
                    Leave(session, false);
                    break;
            }
            // Acks and out-of-sync need no answer.
            return true;
        }

        public void Close()
        {
            isClosed = true;
            myKeepAlive.Dispose();
            mySocket.Dispose();
        }

        private nMulticastDetails details(short streamId, byte command)
        {
            nMulticastDetails evt = new nMulticastDetails();
            evt.setStreamId(streamId);
            evt.setResourceId(GroupId);
            sCommand.SetValue(evt, command);
            return evt;
        }

        /// <summary>
        /// Whether the missed-packets bitmap (bit i from the end: buffer i after the first)
        /// names the buffer; no bit set names every buffer from the first on.
        /// </summary>
        private static bool missing(byte[] map, long index)
        {
            if (map == null || map.All(b => b == 0))
            {
                return true;
            }
            int at = map.Length - 1 - (int)(index / 8);
            return at >= 0 && (map[at] & (1 << (int)(index % 8))) != 0;
        }

        /// <summary>
        /// The event, after a marker, in buffers that fit the packet size once encrypted and
        /// signed; they go out at once unless a member is joining.
        /// </summary>
        private void send(nEvent evt)
        {
            MemoryStream bytes = new MemoryStream();
            bytes.Write(sMarker);
            fEventOutputStream eos = new fEventOutputStream(bytes, nEventFactory.getDefault(), true);
            eos.writeEvent(evt);
            eos.flush();
            byte[] data = bytes.ToArray();
            int room = Config.getPacketSize() - fBuffer.headerSize - myDigest.getLength();
            if (myAes != null)
            {
                room = room / 16 * 16 - 1;
            }
            for (int at = 0; at < data.Length; at += room)
            {
                byte[] part = data.Skip(at).Take(room).ToArray();
                myBuffers.Add(new fBuffer(myNextId++, myAes == null ? part : myAes.EncryptCbc(part, myIv, PaddingMode.PKCS7)));
            }
            if (myBuffers.Count > Config.getUnAckedWindowSize())
            {
                myBuffers.RemoveRange(0, myBuffers.Count - Config.getUnAckedWindowSize());
            }
            flushUnlessJoining();
        }

        private void flushUnlessJoining()
        {
            if (isClosed || myMembers.Values.Any(m => m.JoiningSince != null))
            {
                return;
            }
            foreach (fBuffer buffer in myBuffers.Where(b => b.getId() > myLastSent))
            {
                mySocket.SendTo(buffer.packBuffer(myDigest), myGroup);
                myLastSent = buffer.getId();
            }
        }

        private void resend(ClientConnection session, short streamId, Func<fBuffer, bool> which)
        {
            foreach (fBuffer buffer in myBuffers.Where(which))
            {
                session.sendOutOfBand(streamId, Retransmitted, o => o.writeByteArray(buffer.packBuffer(null)));
            }
        }

        /// <summary>
        /// Every keep-alive interval: members that have not said they are in sync within the
        /// establishment timeout no longer hold the stream back; the last id sent goes out.
        /// </summary>
        private void keepAlive()
        {
            lock (myLock)
            {
                if (isClosed)
                {
                    return;
                }
                foreach (Member member in myMembers.Values.Where(m => m.JoiningSince < DateTime.UtcNow.AddMilliseconds(-Config.getClientEstablishmentTimeout())))
                {
                    member.JoiningSince = null;
                }
                flushUnlessJoining();
                if (myLastSent >= 0)
                {
                    mySocket.SendTo(fBuffer.getKeepAliveBuffer(myLastSent, myDigest), myGroup);
                }
            }
        }
    }
}
