namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// 
    /// 	nQueueTransactionReader.java
    /// 
    /// 	This is no longer a server side call and can only be run on the client to
    /// 	perform local queue based transaction commits and raisings. Do not invoke
    /// 	this method from another client as it will cause huliuganz fights.
    /// </summary>
    public interface nQueueTransactionReader
    {
        /// <summary>
        /// 	Instruct the server to commit the oldest inflight event
        /// 	@since 2.5
        /// </summary>
        void commit();

        /// <summary>
        /// 	Instruct the server to commit the event with the specified event id
        /// 	@param eventId
        /// 	@since 2.5
        /// </summary>
        void commit(long eventId);

        /// <summary>
        /// 	Instruct the server to rollback the oldest inflight event
        /// 	@since 2.5
        /// </summary>
        void rollback();

        /// <summary>
        /// 	Instruct the server to rollback the event with the specified event id
        /// 	@param eventId
        /// 	@since 2.5
        /// </summary>
        void rollback(long eventId);
    }
}
