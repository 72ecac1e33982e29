/*
 * Adds getters and setters for further driver settings but holds no state of its own: every
 * accessor reads or writes a protected field declared in fDriverConfig. As a result, values set
 * here are the ones fDriverConfig copies, serializes and reads back.
 */
using System;

namespace com.lanritro.foundation.drivers.configuration
{
    public class fBaseDriverConfig : fDriverConfig
    {
        public fBaseDriverConfig() : base() { }

        /// <summary>
        /// Leaving out autoStart gives true.
        /// </summary>
        public fBaseDriverConfig(String name, String protocol, String adapter,
                                int port)
            : this(name, protocol, adapter, port, true)
        {
        }

        public fBaseDriverConfig(String name, String protocol, String adapter,
                                int port, bool autoStart)
            : base(name, protocol, adapter, port, autoStart)
        {
        }

        public virtual String getAlias()
        {
            return myAlias;
        }

        public virtual void setAlias(String alias)
        {
            myAlias = alias;
        }

        public virtual int getBacklog()
        {
            return myBacklog;
        }

        public virtual void setBacklog(int backlog)
        {
            myBacklog = backlog;
        }

        /// <summary>
        /// The thread count is stored in myPoolSize, which starts at 4 and is written to the stream
        /// as the pool size.
        /// </summary>
        public virtual int getThreadCount()
        {
            return this.myPoolSize;
        }

        public virtual int getAuthTimeOut()
        {
            return this.myAuthTimeOut;
        }

        /// <summary>
        /// No range check is made; the stored value starts at 10000.
        /// </summary>
        public virtual void setAuthTimeOut(int timeout)
        {
            this.myAuthTimeOut = timeout;
        }

        public virtual void setThreadCount(int count)
        {
            myPoolSize = count;
        }

        public virtual int getReadBufferSize()
        {
            return myReadBufferSize;
        }

        /// <summary>
        /// The parameter has the same name as the field, so the assignment needs this. to reach the
        /// field.
        /// </summary>
        public virtual void setReadBufferSize(int myReadBufferSize)
        {
            this.myReadBufferSize = myReadBufferSize;
        }

        public virtual int getWriteBufferSize()
        {
            return myWriteBufferSize;
        }

        public virtual void setWriteBufferSize(int myWriteBufferSize)
        {
            this.myWriteBufferSize = myWriteBufferSize;
        }

        public virtual bool isAllowNIO()
        {
            return allowNIO;
        }

        public virtual void setAllowNIO(bool allowNIO)
        {
            this.allowNIO = allowNIO;
        }

        public virtual int getSelectorPoolSize()
        {
            return this.selectorPoolSize;
        }

        public virtual void setSelectorPoolSize(int selectorPoolSize)
        {
            this.selectorPoolSize = selectorPoolSize;
        }

    }
}
