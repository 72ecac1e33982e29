/*
 * Describes a multicast stream for a connection: a stream id, a command (sAdd through sInsync), a
 * resource id, and an optional multicast configuration and local IP address. The event is marked
 * not synchronous when it is constructed. performWrite puts a presence byte first so that
 * performRead knows which optional parts follow the fixed fields.
 */
using System;
using com.lanritro.foundation.io;
using com.lanritro.foundation.drivers.configuration;

namespace com.lanritro.nirvana.nbase.events
{
    public class nMulticastDetails : nSynchronous
    { 
        /// <summary>
        /// Command codes stored in myCommand; the three-argument constructor always uses sAdd.
        /// </summary>
        public static byte sAdd = 1;
        public static byte sDelete = 2;
        public static byte sRemove = 3;
        public static byte sPing = 4;
        public static byte sInsync = 5; 
        private short myStreamId;
        private String myLocalIPAddress;
        private byte myCommand;
        private fMulticastConfig myConfig;
        private long myResourceId;
        public nMulticastDetails()
            : base(nEventFactory.MULTICAST_CONNECTION_DETAILS)
        {
            setSynchronous(false);
        }

        public nMulticastDetails(short streamId, fMulticastConfig cfg,String localIPAddress)
            : this()
        {
            this.myStreamId = streamId;
            this.myConfig = cfg;
            this.myLocalIPAddress = localIPAddress;
            myCommand = sAdd;
        }

        public nMulticastDetails(short streamId, byte command)
            : this()
        {
            this.myStreamId = streamId;           
            this.myCommand = command;
        }

        public override nEvent createInstance()
        {
            return new nMulticastDetails();
        }

        public short getStreamId()
        {
            return myStreamId;
        }
        /// <summary>
        /// Accepts only values from sAdd to sPing (1 to 4); any other value, sInsync included,
        /// returns without changing the command.
        /// </summary>
        public void setCommand(byte val)
        {
            if (val < sAdd || val > sPing)
            {
                return;
            }
            myCommand = val;
        }
        public byte getCommand()
        {
            return myCommand;
        }
        public long getResourceId()
        {
            return myResourceId;
        }
        public void setResourceId(long id)
        {
            myResourceId = id;
        }
        public void setStreamId(short myStreamId)
        {
            this.myStreamId = myStreamId;
        }

        public fMulticastConfig getConfig()
        {
            return myConfig;
        }

        public void setConfig(fMulticastConfig config)
        {
            myConfig = config;
        }
        public String getLocalIPAddress()
        {
            return myLocalIPAddress;
        }

        public void setLocalIPAddress(String myLocalIPAddress)
        {
            this.myLocalIPAddress = myLocalIPAddress;
        }
        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            // Presence byte: bit 0 marks the configuration and bit 1 the address. For example,
            // both present gives 1 + 2 = 3, and only the address gives 2.
            byte b = 0;
            if (myConfig != null)
            {
                b++;
            }
            if (myLocalIPAddress != null)
            {
                b += 2;
            }
            oos.writeByte(b);

            // The fixed fields come after the presence byte and before the optional parts,
            // matching the order performRead expects.
            oos.writeShort(myStreamId);
            oos.writeByte(myCommand);
            oos.writeLong(myResourceId);
            if (myConfig != null)
            {
                myConfig.writeExternal(oos);
            }
            if (myLocalIPAddress != null)
            {
                oos.writeString(myLocalIPAddress);
            }
        }
        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            byte b = ois.readByte();

            myStreamId = ois.readShort();
            myCommand = ois.readByte();
            myResourceId = ois.readLong();
            // Optional parts are read in the order they were written, configuration first and then
            // address; a part that is absent stays null.
            if ((b & 0x01) != 0)
            {
                myConfig = new fMulticastConfig();
                myConfig.readExternal(ois);
            }
            if ((b & 0x02) != 0)
            {
                myLocalIPAddress = ois.readString();
            }
        }
    }
}
