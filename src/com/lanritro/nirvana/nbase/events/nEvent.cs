using System;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    /// <summary>
    /// Base of every protocol event. The factory writes the type id before the body; the body is
    /// what performWrite writes, and a direct subclass adds no header of its own.
    /// </summary>
    [Serializable]
    public abstract class nEvent : fBaseEvent
    {
        /// <summary>
        /// The event's type id.
        /// </summary>
        protected int hs;
        protected fEventDictionary myDictionary;
        private long myKey;
        private bool myMarked;
        [NonSerialized]
        private nRequestCallback myCallback;

        protected nEvent()
        {
        }

        protected nEvent(int id)
        {
            hs = id;
        }

        /// <summary>
        /// A new empty event of the same type, to be read into.
        /// </summary>
        public abstract nEvent createInstance();

        public abstract void performRead(fEventInputStream ois);

        public abstract void performWrite(fEventOutputStream oos);

        public virtual void readExternal(fEventInputStream ois)
        {
            performRead(ois);
        }

        public virtual void writeExternal(fEventOutputStream oos)
        {
            performWrite(oos);
        }

        public virtual int getId()
        {
            return hs;
        }

        public virtual void setId(int id)
        {
            hs = id;
        }

        public virtual long getKey()
        {
            return myKey;
        }

        public virtual void setKey(long newKey)
        {
            myKey = newKey;
        }

        public virtual int getSize()
        {
            return 0;
        }

        public virtual fEventDictionary getDictionary()
        {
            return myDictionary;
        }

        public virtual void setDictionary(fEventDictionary dict)
        {
            myDictionary = dict;
        }

        public virtual fEventDictionary getHeaderDictionary()
        {
            return null;
        }

        public virtual long getTTL()
        {
            return 0;
        }

        public virtual bool isPersistant()
        {
            return false;
        }

        public virtual byte[] getData()
        {
            return null;
        }

        public virtual string getIndentifier()
        {
            return GetType().Name;
        }

        /// <summary>
        /// Traced events travel with bit 0x80 set on their id.
        /// </summary>
        public virtual bool isMarked()
        {
            return myMarked;
        }

        public virtual void setMarked()
        {
            myMarked = true;
        }

        public virtual void processLoopback()
        {
        }

        public virtual bool isOldVersion()
        {
            return false;
        }

        /// <summary>
        /// True when the sender waits for a reply; a plain event is not answered.
        /// </summary>
        public virtual bool isSynchronous()
        {
            return false;
        }

        public virtual int getPriority()
        {
            return 4;
        }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        public virtual fBaseEvent getClone()
        {
            return (fBaseEvent)Clone();
        }

        /// <summary>
        /// Hooks for events that cache a serialised form: dropped before cloning, and on the
        /// clone.
        /// </summary>
        protected internal virtual void releaseCache()
        {
        }

        protected internal virtual void resetCache()
        {
        }

        /// <summary>
        /// Called with the reply to this request; not sent.
        /// </summary>
        public virtual nRequestCallback getCallback()
        {
            return myCallback;
        }

        public virtual void setCallback(nRequestCallback callback)
        {
            myCallback = callback;
        }
    }
}
