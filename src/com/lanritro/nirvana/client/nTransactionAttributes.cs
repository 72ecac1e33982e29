/*
 * Holds the channel, time to live and commit timeout that nTransaction reads when it is built.
 * Constructors that take a channel reject a null channel, a TTL above the session's server
 * transaction TTL, and a TTL below -2. The default constructor and the setters skip these checks.
 */
namespace com.lanritro.nirvana.client {
    public class nTransactionAttributes
    {

        private nAbstractChannel myChannel;

        /// <summary>
        /// Defaults to -2, the lowest value the checking constructors accept.
        /// </summary>
        private long myTTL;
        /// <summary>
        /// Wait limit for commit and abort. It stays 0 unless the three-argument constructor or
        /// setTimeout sets it, and 0 means one attempt with no final server check.
        /// </summary>
        private long myTimeout;

        /// <summary>
        /// Leaves the channel null. A channel must be set with setChannel before an nTransaction is
        /// built, because that constructor reads the channel's session.
        /// </summary>
        public nTransactionAttributes()
        {
            myChannel = null;
            myTTL = -2;
            myTimeout = 0;
        }
        public nTransactionAttributes(nAbstractChannel aChannel) : this(aChannel, -2)
        {
        }

        public nTransactionAttributes(nAbstractChannel aChannel, long aTimeToLive)
        {
            if (aChannel == null)
            {
                throw new nTransactionException("Channel can not be null");
            }
            myChannel = aChannel;
            // Both sides of | are always evaluated. For example, with a server TTL of 60000, the
            // values 60000 and -2 pass, while 60001 and -3 are rejected.
            if (aTimeToLive > aChannel.myChannel.mySession.getServerTransactionTTL() | aTimeToLive < -2)
            { 
                throw new nTransactionException("The time out specified exceeds the servers", aChannel.myChannel.mySession.getServerTransactionTTL());
            }
            myTTL = aTimeToLive;
        }


        /**
         * Constructor for transaction attributes<p>
         *
         *
         * @param aChannel The channel the TXN is to operate on
         * @param aTimeToLive The time to live of the transaction in milliseconds
         * @param aTimeout The amount of time to wait for the transaction to complete in milliseconds
         * @throws nTransactionException
         */
        public nTransactionAttributes(nAbstractChannel aChannel, long aTimeToLive, long aTimeout)
        {
            if (aChannel == null)
            {
                throw new nTransactionException("Channel can not be null");
            }
            myChannel = aChannel;
            if (aTimeToLive > aChannel.myChannel.mySession.getServerTransactionTTL() | aTimeToLive < -2)
            {
                throw new nTransactionException("The time out specified exceeds the servers", aChannel.myChannel.mySession.getServerTransactionTTL());
            }
            myTTL = aTimeToLive;
            myTimeout = aTimeout;
        }


        public nAbstractChannel getChannel()
        {
            return myChannel;
        }

        public long getTTL()
        {
            return myTTL;
        }

        /// <summary>
        /// Takes an nChannel and stores it in the base channel field without any null or TTL check.
        /// </summary>
        public void setChannel(nChannel aChannel)
        {
            myChannel = aChannel;
        }

        public void setTTL(long aTimeToLive)
        {
            myTTL = aTimeToLive;
        }

        public long getTimeout()
        {
            return myTimeout;
        }

        public void setTimeout(long timeout)
        {
            this.myTimeout = timeout;
        }
    }
}
