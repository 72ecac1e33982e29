/*
 * Abstract base for a connection driver: subclasses supply the streams, timeouts, ids and
 * connection details, and this class handles authentication through a login context. Callers are
 * expected to call open first, which passes the driver to the login context's login and throws
 * unless the response reports it as authenticated. Later they call close, which logs out and then
 * marks the driver closed. The subject used in the error message comes from setSubject or, failing
 * that, from the login context.
 */
using System.IO;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.security;

namespace com.lanritro.foundation.drivers
{
    public abstract class fDriver : fBaseObject
    {
        /// <summary>
        /// Guards myIdx so that concurrent getNextId calls never hand out the same value.
        /// </summary>
        private static readonly object myLock = new object();
        private static long myIdx = 0;

        protected fLoginContext myAuthHandler;
        protected fConnectionDetails myConnDet;
        protected string myID;
        protected string myLocalID;
        protected string myProtocolId;
        /// <summary>
        /// This and myWeight are the defaults that getType and getConnectionWeight return until a
        /// subclass assigns real values.
        /// </summary>
        protected string myType = "Unknown";
        protected int myWeight = -1;
        protected fSubject mySubject;
        protected bool isClosed;

        public fDriver(fLoginContext ahandler)
        {
            myAuthHandler = ahandler;
        }

        public virtual bool isIPC()
        {
            return false;
        }
        protected static long getNextId()
        {
            long next;
            lock (myLock)
            {
                // Post-increment hands back the value before the bump, so the first call returns
                // 0, the next returns 1, and so on.
                next = myIdx++;
            }
            return next;
        }
        public static void debugLog(string msg)
        {
            // Messages are dropped unless the shared connection-debug flag is on.
            if (fConnectionDetails.sEnableConnectionDebug)
            {
                fLogger.println(fLogger.sInformative, "Relaybox:Driver Debug> " + msg);
            }
        }
        public virtual void open()
        {
            fLoginResponse response = myAuthHandler.login(this);
            if (!response.authenticated())
            {
                throw new System.Exception("An error occured while authenticating driver " + getId() + " with Subject " + getSubject());
            }

        }
        public virtual void updateResource(string resourceID, object[] param)
        {
        }
        public virtual void close()
        {
            myAuthHandler.logout(this);
            // The flag is set only after logout returns, so if logout throws, hasClosed still
            // reports false.
            isClosed = true;
        }

        public virtual fSubject getSubject()
        {
            // An explicitly set subject wins. Only when none is set is the login context's subject
            // used, and if that is also null, null is returned.
            if (mySubject == null)
            {
                if (myAuthHandler.getSubject() != null)
                {
                    return myAuthHandler.getSubject();
                }
            }
            return mySubject;
        }

        public virtual void setSubject(fSubject sub)
        {
            mySubject = sub;

        }
        public virtual int getConnectionWeight()
        {
            return myWeight;
        }
        public virtual string getType()

        {
            return myType;
        }

        public void setProtocolId(string id)
        {
            this.myProtocolId = id;
        }
        internal void setID(string id)
        {
            myID = id;
            // The local id is seeded only from the first id set. Later setID calls change myID but
            // leave myLocalID alone.
            if (myLocalID == null)
            {
                myLocalID = (id);
            }
        }

        public fLoginContext getLoginContext()
        {
            return myAuthHandler;
        }

        public bool hasClosed()
        {
            return isClosed;
        }

        public abstract fConnectionDetails getConnectionDetails();

        public abstract bool isSecure();

        public abstract Stream getInputStream();

        public abstract Stream getOutputStream();

        public abstract void setTimeout(int value);

        public abstract int getTimeout();

        public abstract string getId();

        public abstract string getLocalId();

        public abstract int getLocalPort();
    }
}
