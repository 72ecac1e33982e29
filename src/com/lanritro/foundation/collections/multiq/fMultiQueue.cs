namespace com.lanritro.foundation.collections.multiq
{
    /// <summary>
    /// Queue spread over several inner queues. Which queue put fills and which one pop drains is
    /// decided by strategies that subclasses supply. Every operation on it locks myQueues.
    /// </summary>
    internal abstract class fMultiQueue<T> : fQueue<T>
    {
	    /// <summary>
	    /// Reference to the fQueue instances.
	    /// </summary>
	    internal readonly fQueue<T>[] myQueues;
	
	    /// <summary>
	    /// The number of queues this instance will use.
	    /// </summary>
	    private readonly int myQueueNumber;
	
	    /// <summary>
	    /// The initial capacity of each queue.
	    /// </summary>
	    private readonly int myInitialQueueSize;	

	    /// <summary>
	    /// Put strategy.
	    /// </summary>
	    private readonly fPutStrategy<T> myPutStrategy;
	
	    /// <summary>
	    /// Pop strategy.
	    /// </summary>
	    private readonly fPopStrategy<T> myPopStrategy;
		
		/// <summary>
		/// size
		/// </summary>
		private int mySize;
	
	    /// <summary>
	    /// Specifies the strategy storing the next item.
	    /// </summary>
	    internal abstract  fPutStrategy<T> initPutStrategy();
	
	    /// <summary>
	    /// Specifies the strategy getting the next item.
	    /// </summary>
	    internal abstract fPopStrategy<T> initPopStrategy();
	
	    /// <summary>
	    /// Constructor.
	    /// </summary>
	    public fMultiQueue(int numberOfQueues, int initialQueueSize)
	    {
	        myQueueNumber = numberOfQueues;
	        myInitialQueueSize = initialQueueSize;
	        myQueues = new fQueue<T>[numberOfQueues];
	        for (var i = 0; i < numberOfQueues; i++ )
	        {
	            myQueues[i] = new Queue<T>(initialQueueSize);
	        }
	
	        // These abstract calls run inside the base constructor, before any subclass
	        // constructor body. They can use myQueues but not fields that a subclass sets in its
	        // own constructor.
	        myPopStrategy = initPopStrategy();
	        myPutStrategy = initPutStrategy();
	    }

	    public void put(T obj)
	    {
		    lock (myQueues)
		    {
			    myPutStrategy.put(obj);
			    mySize++;
		    }
	    }

	    public T pop()
	    {
		    lock (myQueues)
		    {
			    // An empty queue returns default(T), so for reference types a stored null and an
			    // empty queue look the same.
			    if (mySize == 0)
			    {
				    return default(T);
			    }
			    var t = myPopStrategy.pop();
			    mySize--;
			    return t;
		    }
	    }

	    public T top()
	    {
		    lock (myQueues)
		    {
			    return myPopStrategy.top();
		    }
	    }

	    public int size()
	    {
	        return mySize;
	    }
    }
}
