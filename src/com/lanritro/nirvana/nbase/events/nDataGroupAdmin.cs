/*
 * Carries one data group administration command, chosen by an int code, together with whatever
 * arguments that command uses. These can be a name, a group name, stream names, a single group, a
 * collection of groups, listener and registration flags, multicast and snoop settings, conflation
 * settings and a delivery priority. performWrite sends the command code and then one int of flag
 * bits that records which optional parts follow and also holds the boolean settings and the
 * priority. performRead decodes that int, reads exactly the parts whose bits are set in the same
 * order, and rebuilds the booleans and the priority from it. Conflation settings live in a small
 * dictionary that exists only while conflation is configured.
 */
using System;
using System.Collections.Generic;
using fEventInputStream = com.lanritro.foundation.io.fEventInputStream;
using fEventOutputStream = com.lanritro.foundation.io.fEventOutputStream;
using fEventDictionary = com.lanritro.foundation.fbase.fEventDictionary;

namespace com.lanritro.nirvana.nbase.events
{
    public class nDataGroupAdmin : nSynchronous
    {
        /// <summary>
        /// Dictionary keys under which the conflation interval and merge flag are stored in
        /// myConflationConfig.
        /// </summary>
        private const string c_Interval = "i";
        private const string c_Merge = "m";
        /// <summary>
        /// Command codes, sent as the first int by performWrite. The value of sDelStream, 11, is
        /// also used as the shift that places the priority in the flag word.
        /// </summary>
        public const int sAddGroup = 0;
        public const int sDelGroup = 2;
        public const int sGetDefault = 3;
        public const int sAddGroups = 4;
        public const int sGetAll = 5;
        public const int sDelGroups = 6;
        public const int sRecoverClient = 7;
        public const int sAddStream = 10;
        public const int sDelStream = 11;
        public const int sAddPublishers = 21;
        public const int sGetPublishers = 22;
        public const int sDelPublishers = 23;
        private int myCommand;
        private string myName;
        private string myGroup;
        private string[] myStreams;
        private nDataGroup myDataGroup;
        private System.Collections.ObjectModel.Collection<nDataGroup> myGroups;
        private bool registerListener = false;
        private bool _hasGroupRegistration = false;
        private bool _isSnoop = false;
        private bool enableMulticast = false;
        private bool deleteReplacedEvents = false;
        private fEventDictionary myConflationConfig = null;
        /// <summary>
        /// Defaults to 4, and setPriority keeps it in the range 0 to 9, so it fits in the four flag
        /// bits reserved for it.
        /// </summary>
        private int priority = 4;
        /// <summary>
        /// Every constructor chains here, so the event id is always DATA_GROUP_ADMIN.
        /// </summary>
        public nDataGroupAdmin() : base(nEventFactory.DATA_GROUP_ADMIN)
        {
        }
        /// <summary>
        /// listener sets the register-listener flag, which is sent as flag bit 8.
        /// </summary>
        public nDataGroupAdmin(int cmd, bool listener) : this()
        {
            registerListener = listener;
            myCommand = cmd;
        }
        public nDataGroupAdmin(int cmd) : this()
        {
            myCommand = cmd;
        }
        public nDataGroupAdmin(int cmd, string name) : this(cmd)
        {
            myName = name;
        }
        public nDataGroupAdmin(int cmd, string[] names) : this(cmd)
        {
            myStreams = names;
        }
        /// <summary>
        /// Here the third argument is stored as the name and the second as the group name.
        /// </summary>
        public nDataGroupAdmin(int cmd, string group, string add) : this(cmd)
        {
            myName = add;
            myGroup = group;
        }
        public nDataGroupAdmin(int cmd, string group, string[] add) : this(cmd)
        {
            myStreams = add;
            myGroup = group;
        }
        public virtual int getCommand()
        {
            return myCommand;
        }
        public virtual string Name
        {
            set
            {
                myName = value;
            }
            get
            {
                return myName;
            }
        }
        /// <summary>
        /// The collection is stored by reference, and performWrite sends it under flag bit 2.
        /// </summary>
        public virtual void setGroups(System.Collections.ObjectModel.Collection<nDataGroup> global)
        {
            myGroups = global;
        }
        public virtual void setGroup(nDataGroup group)
        {
            myDataGroup = group;
        }
        public virtual nDataGroup getGroup()
        {
            return myDataGroup;
        }
        public virtual System.Collections.Generic.IEnumerable<nDataGroup> getGroups()
        {
            return myGroups;
        }
        public virtual string getGroupName()
        {
            return myGroup;
        }
        public virtual bool hasRegisterListener()
        {
            return registerListener;
        }
        public virtual void setRegisterListener(bool flag)
        {
            registerListener = flag;
        }
        public string[] getStreams()
        {
            return myStreams;
        }
        public bool isSnoopStream()
        {
            return _isSnoop;
        }
        public void setSnoopStream(bool flag)
        {
            _isSnoop = flag;
        }
        /// <summary>
        /// Clearing the streams also clears flag bit 32, so no stream list is sent on the next
        /// write.
        /// </summary>
        public void resetStreams()
        {
            myStreams = null;
        }
        public void setEnableMulticast(bool enableMulticast)
        {
            this.enableMulticast = enableMulticast;
        }
        public bool isEnableMulticast()
        {
            return enableMulticast;
        }
        public override nEvent createInstance()
        {
            // The command passed here does not survive a read, because performRead overwrites it
            // with the value from the stream.
            return new nDataGroupAdmin(sAddGroup);
        }
        /// <summary>
        /// Whether or not this group has conflation config set
        /// </summary>
        /// <returns>true if conflation is configured for this group</returns>
        public bool hasConflation()
        {
            return myConflationConfig != null;
        }

        /// <summary>
        /// Sets the conflation interval for the group.Set to 0 or less to remove conflation for this group
        /// </summary>
        public void setConflationInterval(long interval)
        {
            // Clearing drops the whole dictionary, including any merge flag. After
            // setConflationMerge(true) followed by setConflationInterval(0), hasConflation is
            // false and getConflationMerge returns false.
            if (interval <= 0)
            {
                myConflationConfig = null;
                return;
            }
            else if (myConflationConfig == null)
            {
                myConflationConfig = new fEventDictionary();
            }
            myConflationConfig.put(c_Interval, interval);
        }
        public bool hasGroupRegistration()
        {
            return _hasGroupRegistration;
        }
        public void setGroupRegistration(bool hasGroupRegistration)
        {
            this._hasGroupRegistration = hasGroupRegistration;
        }
        public long getConflationInterval()
        {
            if (myConflationConfig == null)
            {
                // -1 signals that no conflation is configured.
                return -1;
            }
            return myConflationConfig.getLong(c_Interval);
        }
        public void setConflationMerge(bool performMerge)
        {
            // Setting only the merge flag still creates the dictionary, so hasConflation becomes
            // true even when no interval is set.
            if (myConflationConfig == null)
            {
                myConflationConfig = new fEventDictionary();
            }
            myConflationConfig.put(c_Merge, performMerge);
        }

        public bool getConflationMerge()
        {
            if (myConflationConfig == null)
            {
                return false;
            }
            return myConflationConfig.getBoolean(c_Merge);
        }

        /// <summary>
        /// 
        /// Value of whether to delete Events on the queue when they are replaced by a conflation. If conflation is turned off this value is ignored
        /// Used for resilient queues that regularly fill up for a variety of events and we want only the latest conflated events sent to the client when the screen resumes
        /// 
        /// </summary>
        public bool isDeleteReplacedEvents()
        {
            return deleteReplacedEvents;
        }

        public void setDeleteReplacedEvents(bool deleteReplacedEvents)
        {
            this.deleteReplacedEvents = deleteReplacedEvents;
        }

        /// <summary>
        /// 
        /// Set the delivery priority that messages on this group should have
        /// </summary>
        /// <param name="newPriority">Priority must be between 0 and 9. Where 0 is LOWEST and 9 is HIGHEST</param>
        public void setPriority(int newPriority)
        {
            if (newPriority < 0 || newPriority > 9)
            {
                throw new System.ArgumentOutOfRangeException("newPriority", "Group Priority must be between 0 and 9");
            }
            this.priority = newPriority;
        }

        /// <summary>
        /// 
        /// Returns the delivery priority applied to all messages of this group
        /// </summary>
        /// <returns>Priority between 0 and 9</returns>
        public int getPriority()
        {
            return this.priority;
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            /*
            0 - has name
            1 - has group collection
            2 - has group name
            3 - has register listener flag
            4 - has DataGroup object
            5 - has Streams
            6 - has conflation config
            7 - hasGroupRegistration
            8 - _isSnoop
            9 - enableMulticast
            10 - deleteReplacedEvents
            11-14 - group priority
            */
            int flag = 0;
            if (myName != null)
            {
                flag += 1;
            }
            if (myGroups != null)
            {
                flag += 2;
            }
            if (myGroup != null)
            {
                flag += 4;
            }
            if (registerListener)
            {
                flag += 8;
            }
            if (myDataGroup != null)
            {
                flag += 16;
            }
            if (myStreams != null)
            {
                flag += 32;
            }
            if (myConflationConfig != null)
            {
                flag += 64;
            }
            if (_hasGroupRegistration)
            {
                flag += 128;
            }
            if (_isSnoop)
            {
                flag += 256;
            }
            if (enableMulticast)
            {
                flag += 512;
            }
            if (deleteReplacedEvents)
            {
                flag += 1024;
            }
            // The priority occupies bits 11 to 14. A named request with the register-listener flag
            // and priority 4 gives 1 + 8 + (4 << 11) = 8201.
            flag += (priority << sDelStream);
            // After the command and the flag word, the payload follows in the order name, groups,
            // group name, data group, streams, conflation, and performRead must read it in that
            // same order. Flag 8 and the flags from 128 upward carry no payload.
            oos.writeInt(myCommand);
            oos.writeInt(flag);
            if (myName != null)
            {
                oos.writeString(myName);
            }
            if (myGroups != null)
            {
                // The group count is written before the groups so the reader knows how many to
                // rebuild.
                IEnumerator<nDataGroup> it = myGroups.GetEnumerator();
                oos.writeInt(myGroups.Count);
                while (it.MoveNext())
                {
                    it.Current.writeExternal(oos);
                }
            }
            if (myGroup != null)
            {
                oos.writeString(myGroup);
            }
            if (myDataGroup != null)
            {
                myDataGroup.writeExternal(oos);
            }
            if (myStreams != null)
            {
                // Streams are written as a count followed by each name.
                oos.writeInt(myStreams.Length);
                for (int ctr = 0; ctr < myStreams.Length; ctr++)
                {
                    oos.writeString(myStreams[ctr]);
                }
            }
            if (myConflationConfig != null)
            {
                myConflationConfig.writeExternal(oos);
            }
        }
        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            myCommand = ois.readInt();
            int flag = ois.readInt();
            if ((flag & 1) != 0)
            {
                myName = ois.readString();
            }
            if ((flag & 2) != 0)
            {
                int size = ois.readInt();
                // A fresh collection is built for the incoming groups, and each group is read into
                // a new nDataGroup.
                myGroups = new System.Collections.ObjectModel.Collection<nDataGroup>();
                for (int ctr = 0; ctr < size; ctr++)
                {
                    nDataGroup temp = new nDataGroup();
                    temp.readExternal(ois);
                    myGroups.Add(temp);
                }
            }
            if ((flag & 4) != 0)
            {
                myGroup = ois.readString();
            }
            // The boolean settings are assigned from the flag word on every read, so a clear bit
            // resets them to false instead of leaving an earlier value.
            registerListener = !((flag & 8) == 0);
            if ((flag & 16) != 0)
            {
                myDataGroup = new nDataGroup();
                myDataGroup.readExternal(ois);
            }
            if ((flag & 32) != 0)
            {
                int size = ois.readInt();
                List<string> streams = new List<string>();
                for (int ctr = 0; ctr < size; ctr++)
                {
                    streams.Add(ois.readString());
                }
                myStreams = streams.ToArray();
            }
            if ((flag & 64) != 0)
            {
                myConflationConfig = new fEventDictionary();
                myConflationConfig.readExternal(ois);
            }
            _hasGroupRegistration = !((flag & 128) == 0);
            _isSnoop = !((flag & 256) == 0);
            enableMulticast = !((flag & 512) == 0);
            deleteReplacedEvents = !((flag & 1024) == 0);
            // Shifting right by 11 and masking with 15 recovers the priority, so a flag word of
            // 8201 gives 4.
            priority = (flag >> sDelStream) & 15;
        }
    }
}
