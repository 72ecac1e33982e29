using System;

namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// Supertype for all Nirvana named objects, eg. Durables
	/// </summary>
    [Obsolete("nNamedObject is deprecated since 10.1. Please use the implementations of nDurable.")]
    public class nNamedObject
	{
        protected internal const string FUNCTION_NOT_SUPPORTED_MSG = "Function is not supported for this durable type.";
        /// <summary>
        /// Default shared queue Id is -1
        /// </summary>
        public const long DEFAULT_SHARED_QUEUE_ID = -1;
        protected internal long eid;
        protected internal long id;
        protected internal bool clusterWide;
        protected internal bool persistent;
        protected internal bool priorityEnabled;
        protected internal string name;
        protected internal long queueLength;
        protected internal string selector;
        protected internal bool shared;
        protected internal bool queued;
        protected internal bool serial;
        /// <summary>
        /// Starts at DEFAULT_SHARED_QUEUE_ID (-1) and keeps that value unless the nine-argument
        /// constructor supplies one.
        /// </summary>
        protected internal long hiddenQueueId = DEFAULT_SHARED_QUEUE_ID;
        /// <summary>
        /// Every constructor chains to this one, so shared and queued always start false;
        /// subclasses set them if needed.
        /// </summary>
        internal nNamedObject(String name, long eid, long id, bool persist, bool clusterWide, bool priority, long queueLength)
        {
            this.name = name;
            this.eid = eid;
            this.id = id;
            this.persistent = persist;
            this.clusterWide = clusterWide;
            this.priorityEnabled = priority;
            this.queueLength = queueLength;
            this.shared = false;
            this.queued = false;
        }
        /// <summary>
        /// Adds a selector to the base constructor; without this overload the selector stays null.
        /// </summary>
        internal nNamedObject(String name, long eid, long id, bool persist, bool clusterWide, bool priority, long queueLength, String selector) : this(name, eid, id, persist, clusterWide, priority, queueLength)
        {
            this.selector = selector;
        }
        /// <summary>
        /// Only this overload changes hiddenQueueId from its default of -1.
        /// </summary>
        internal nNamedObject(string name, long eid, long id, bool persist, bool clusterWide, bool priority, long queueLength, String selector, long hiddenQueueId) : this(name, eid, id, persist, clusterWide, priority, queueLength, selector)
        {
            this.hiddenQueueId = hiddenQueueId;
        }
        
        internal long getHiddenQueueId()
        {
            return hiddenQueueId;
        }
		
		/// <summary>
		/// Returns the named objects name
		/// </summary>
		/// <returns>The name of the nNamedObject</returns>
		public string getName() {
			return name;
		}

		/// <summary>
		/// Returns the named objects EID
		/// </summary>
		/// <returns>The EID of the nNamedObject</returns>
		public long getEID()
		{
			return eid;
		}
		
		/// <summary>
        /// Returns whether the underlying durable is persistent or not. Deprecated since 10.5.
		/// </summary>
        [Obsolete("The persistent flag is deprecated since 10.5. Persistence of the durable will be defined by the persistence support of the parent channel")]
        public bool isPersistent()
		{
			return persistent;
		}

		/// <summary>
		/// Returns whether the underlying durable is cluster-wide or not. Deprecated since 10.5.
		/// </summary>
		[Obsolete("The cluster-wide flag is deprecated since 10.5. The durable will be treated as cluster-wide if its parent channel is a cluster-wide one.")]
		public bool isClusterWide()
		{
			return clusterWide;
		}
		
		/// <summary>
		/// Returns whether the underlying durable will pay attention to event priorities
		/// </summary>
		public virtual bool isPriorityEnabled()
		{
			return priorityEnabled;
		}

		/// <summary>
		/// Returns the maximum number of non-ack&apos;d events this durable can accept
		/// before it will stop accepting events.
		/// </summary>
        [Obsolete("This method is deprecated since version 10.1. Check Java Admin API instead.")]
        public long getLength()
		{
			return queueLength;
		}

        /// <summary>
        /// Returns the content based filter for the durable or null if there is not one
        /// </summary>
        public string getSelector()
        {
            return selector;
        }

		/// <summary>
		/// Is this a shared durable
		/// </summary>
        public virtual bool isShared()
        {
            return shared;
        }

		/// <summary>
		/// Are ALL events flowing permitted or just ready events
		/// </summary>
        public virtual bool isQueued()
        {
            return queued;
        }

		/// <summary>
		/// NOT CURRENTLY USED
		/// </summary>
        public virtual bool isSerial()
        {
            return serial;
        }
        /// <summary>
        /// Distinct from getEID(): this id is the one sent with named acks and rollbacks by topic
        /// durables.
        /// </summary>
        public long getId()
        {
            return id;
        }

        /// <summary>
        /// <para>
        /// Returns the nUnakedEventsManager associated with this nNamedObject
        /// </para>
        /// <para>
        /// <b>Note</b> that will only affect shared durable MULTICAST type
        /// subscribers, otherwise it will be null
        /// </para>
        ///<seealso cref="nUnackedEventsManager"/>
        /// </summary>
        /// <returns>The nUnackedEventsManager for this nNamsdObject if MULTICAST, otherwise null</returns>
        internal virtual nUnackedEventsManager getUnackedEventsManager()
        {
            // The base type has no manager and always returns null; only an override can supply
            // one.
            return null;
        }
	}
}
