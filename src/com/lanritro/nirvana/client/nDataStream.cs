using System;
using com.lanritro.nirvana.nbase.events;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// Base class for all Nirvana datastreams, such as channels and queues
    /// </summary>
    public class nDataStream
    {
        protected internal string myName;
        protected internal string mySubject;

        public virtual String Name
        {
            get { return myName; }
        }

        public virtual String Subject
        {
            get { return mySubject; }
        }

        /// <summary>
        /// The name and subject are set once here; the properties only read them.
        /// </summary>
        protected internal nDataStream(String name, String subject)
        {
            myName = name;
            mySubject = subject;
        }
    }
}
