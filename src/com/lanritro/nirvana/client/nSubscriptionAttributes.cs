using System;


namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// This class contains parameters that are passed to nSession.subscribe(nSubscriptionAttributes attribs) method.
    /// </summary>
    public class nSubscriptionAttributes
    {
        /// <summary>
        /// Create a new nSubscriptionAttributes object with the speicifed channel name, selector, EID and event callback listener.
        /// </summary>
        /// <param name="name">the name of the channel you wish to subscribe to</param>
        /// <param name="selector">the selector to use or null</param>
        /// <param name="eid">the eid to subscribe from or either nConstants.SUB_FROM_BEGINNING or nConstants.SUB_FROM_NOW</param>
        /// <param name="eventCallback">an instance of nEventListener that the subscriber will use to notify events</param>
        public nSubscriptionAttributes(String name, String selector, long eid, nEventListener eventCallback)
        {
            // Only the channel name is required. The selector and callback may be null.
            if (name == null)
            {
                throw new nIllegalArgumentException("Channel name cannot be null");
            }
            this.myEID = eid;
            this.mySelector = selector;
            this.myChannelName = name;
            this.myCallback = eventCallback;
        }

        /// <summary>
        /// Gets the name of the channel that was set.
        /// </summary>
        /// <returns>the name of the channel passed to the constructor of this object.</returns>
        public virtual String ChannelName
        {
            get
            {
                return this.myChannelName;
            }
        }

        /// <summary>
        /// Returns the selector set for this nSubscriptionAttribute instance.
        /// </summary>
        /// <returns>the selector set on this nSubscriptionAttributes</returns>
        public virtual String Selector
        {
            get
            {
                return this.mySelector;
            }
        }

        /// <summary>
        /// Gets the EID that was specified when this nSubscriptionAttributes was initialised.
        /// </summary>
        /// <returns>the EID either set by the user or nConstants.SUB_FROM_NOW//nConstants.SUB_FROM_BEGINNING</returns>
        public virtual long EID
        {
            get
            {
                return this.myEID;
            }
        }

        /// <summary>
        /// Gets the nEventListener that was set.
        /// </summary>
        /// <returns>the instance of nEventListener passed in the constructor to this object</returns>
        public virtual nEventListener Listener
        {
            get
            {
                return this.myCallback;
            }
        }

        /// <summary>
        /// Returns if the subscription was successful or not.
        /// </summary>
        /// <returns>true if the subscription succeeded, false otherwise</returns>
        public virtual bool Successful
        {
            get
            {
                // Success means only that a channel has been set; it does not look at the
                // exception.
                return !(myChannel == null);
            }
        }

        /// <summary>
        /// Gets the nChannel that was subscribed to by this nSubscriptionAttributes.
        /// </summary>
        /// <returns>the subscribed to nChannelImpl if the subscribe was successful</returns>
        public virtual nChannel Channel
        {
            get
            {
                return this.myChannel;
            }
        }

        /// <summary>
        /// Returns the nBaseClientException thrown during the subscribe process when this nSubscriptionAttributes was passed to nSession.subscribe(nSubscriptionAttributes props) method. This will only be non-null if a subscription failed
        /// </summary>
        public virtual nBaseClientException Exception
        {
            get
            {
                return this.myException;
            }
        }

        /// <summary>
        /// Sets the channel pertaining to this nSubscriptionAttributes instnace if the subscribe succeeded.  This method should only be invoked by nSession.subscribe() method.
        /// </summary>
        /// <param name="channel">the nChannel instance representing the channel that was been subscribed for by this instance</param>
        protected internal virtual void setChannel(nChannel channel)
        {
            // Setting a channel makes Successful true.
            this.myChannel = channel;
        }

        /// <summary>
        /// Sets the exception that occured in the subscribe method. This method is used internally by nSession.subscribe().
        /// This method will overwrite any previous out standing exception with the one provided
        /// </summary>
        /// <param name="exception">the nBaseClientException thrown during the operation of the process.</param>
        protected internal virtual void setException(nBaseClientException exception)
        {
            // Any earlier exception is overwritten.
            this.myException = exception;
        }

        private String myChannelName;
        private String mySelector;
        private long myEID;
        private nEventListener myCallback;
        private nChannel myChannel;
        private nBaseClientException myException;

    }
}
