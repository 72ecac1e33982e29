/*
 * Presents a read-only view of an interface's status held in a single fEventDictionary, each
 * getter looking up one value under a fixed one-letter key. The dictionary is filled by
 * readExternal or shared in by a subclass, and writeExternal writes it back unchanged. Getters for
 * name, status and the read/write bandwidth and totals let a lookup exception reach the caller.
 * The getters for timings, thread and connection counts and byte totals catch any exception and
 * return 0 instead.
 */
using System;
using System.Text;

namespace com.lanritro.nirvana.nbase
{
    using System;
    using com.lanritro.foundation.fbase;
    using com.lanritro.foundation.io;
    /// <summary>
    /// Object that represents a view of an interface
    /// </summary>
    public class nInterfaceStatus : fExternalable
    {
        /// <summary>
        /// Holds every status value. It is protected internal so a subclass can wrap an existing
        /// instance's dictionary. It must be set before any getter or writeExternal is called.
        /// </summary>
        protected internal fEventDictionary myData;
        /// <summary>
        /// @return the interface resource name 
        /// </summary>
        public virtual string Name
        {
            get
            {
                return myData.getString(sName);
            }
        }

        /// <summary>
        /// @return the interface status (ONLINE/OFFLINE)
        /// </summary>
        public virtual int getStatus()
        {
            return myData.getInt(sStatus);
        }

        public virtual int getReadBW()
        {
            return myData.getInt(sReadBW);
        }

        public virtual int getWriteBW()
        {
            return myData.getInt(sWriteBW);
        }

        public virtual int getReadTotal()
        {
            return myData.getInt(sReadTotal);
        }

        public virtual int getWriteTotal()
        {
            return myData.getInt(sWriteTotal);
        }

        /// <summary>
        /// Wrapping the lookup means a dictionary without this key, or a lookup that throws, yields
        /// 0 rather than an exception. The same pattern is used by each getter down to
        /// getFailedConnections.
        /// </summary>
        public virtual long getExhaustedTime()
        {
            try
            {
                return myData.getLong(sExhTime);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        public virtual int getIdleThreads()
        {
            try
            {
                return myData.getInt(sIdleCount);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        public virtual int getExhaustedCount()
        {
            try
            {
                return myData.getInt(sExhCount);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        public virtual long getByteTX()
        {
            try
            {
                return myData.getLong(sTx);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        public virtual long getByteRX()
        {
            try
            {
                return myData.getLong(sRx);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        public virtual long getTotalConnections()
        {
            try
            {
                return myData.getLong(sTotCon);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        public virtual long getAuthTime()
        {
            try
            {
                return myData.getLong(sAuthTime);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        public virtual long getFailedConnections()
        {
            try
            {
                return myData.getLong(sFailed);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        public virtual void readExternal(fEventInputStream ois)
        {
            // A fresh dictionary is created on every read, so values from an earlier read do not
            // carry over. Views that share the old dictionary keep the old values.
            myData = new fEventDictionary();
            myData.readExternal(ois);
        }

        public virtual void writeExternal(fEventOutputStream oos)
        {
            // Writes exactly the entries read or shared in, so a read followed by a write
            // round-trips the same dictionary contents.
            myData.writeExternal(oos);
        }

        /// <summary>
        /// Protected so subclasses can encode their own keys the same way. The multicast subclass
        /// maps several of the same letters to different fields, so a key's meaning depends on
        /// which view reads the dictionary.
        /// </summary>
        protected static readonly UTF8Encoding encoding = new UTF8Encoding();

        private static readonly byte[] sName = encoding.GetBytes("a");
        private static readonly byte[] sStatus = encoding.GetBytes("b");
        private static readonly byte[] sRx = encoding.GetBytes("c");
        private static readonly byte[] sTx = encoding.GetBytes("d");
        private static readonly byte[] sTotCon = encoding.GetBytes("e");
        private static readonly byte[] sAuthTime = encoding.GetBytes("f");
        private static readonly byte[] sFailed = encoding.GetBytes("g");
        private static readonly byte[] sExhTime = encoding.GetBytes("h");
        private static readonly byte[] sIdleCount = encoding.GetBytes("i");
        private static readonly byte[] sExhCount = encoding.GetBytes("j");

        private static readonly byte[] sReadBW = encoding.GetBytes("k");

        private static readonly byte[] sWriteBW = encoding.GetBytes("l");

        private static readonly byte[] sReadTotal = encoding.GetBytes("m");

        private static readonly byte[] sWriteTotal = encoding.GetBytes("n");
    }
}
