/*
 * Keeps one linked FIFO list per priority level and serves elements from the highest level index
 * downward. put appends at the tail of its clamped level using compare-and-swap steps. pop removes
 * from the head of the highest non-empty level. top finds that same element and records its node
 * in myPreviousTop, so the next pop() hands that node out without scanning again. putCount and
 * pullCount together give size().
 */
using System.Collections.Generic;
using System.Linq;
	
namespace com.lanritro.foundation.collections.multiq
{
	/// <summary> * Queue with priority levels</summary>
	public class fConcurrentLinkedPriorityQueue:fQueue<com.lanritro.foundation.fbase.fPrioritized>
	{

        /// <summary>
        /// List cell. The first cell of each level is a sentinel whose value is unused, and a cell
        /// that is popped becomes the new sentinel.
        /// </summary>
        private class fLinkedNode
        {
            internal com.lanritro.foundation.fbase.fPrioritized value;
            internal fLinkedNode next;
        }
        /// <summary>
        /// Number of levels. Levels are indexed 0 to myPriorityLevels - 1, and higher indexes are
        /// served first.
        /// </summary>
        private readonly int myPriorityLevels;
        private readonly fLinkedNode[] myHeads;
        private readonly fLinkedNode[] myTails;

        /// <summary>
        /// Node found by the last top() call; pop() consumes it and then clears it to null.
        /// </summary>
        private fLinkedNode myPreviousTop;
		/// <summary>
		/// Counts of completed puts and pops; their difference is the size.
		/// </summary>
		private long putCount;
        private long pullCount;
		
		/// <summary> Creates a queue with the given number of priority levels.
		/// 
		/// </summary>
		public fConcurrentLinkedPriorityQueue(int priorityLevels)
		{
            myPriorityLevels = priorityLevels;
            myHeads = new fLinkedNode[myPriorityLevels];
            myTails = new fLinkedNode[myPriorityLevels];
			putCount = 0;
            pullCount = 0;

            // Each level starts empty, with head and tail both on the same sentinel; head == tail
            // with a null next means the level is empty.
            for (int i = 0; i < myPriorityLevels; i++)
            {
                myHeads[i] = new fLinkedNode();
                myTails[i] = myHeads[i];
            }
		}
		
		/// <summary> Adds a object onto the queue in the correct priority position.
		/// 
		/// </summary>
		/// <param name="priorityObject">fPrioritized
		/// 
		/// </param>
        public void put(com.lanritro.foundation.fbase.fPrioritized priorityObject)
        {   
            if (priorityObject == null)
                return;

            fLinkedNode newNode = new fLinkedNode();
            newNode.value = priorityObject;
            newNode.next = null;

            // With 4 levels, a priority of 7 is stored at level 3 and a priority of -2 at level 0.
            int priority = priorityObject.getPriority();
            // Negative priorities go to level 0 and priorities above the highest level go to the
            // highest level; the others index the arrays directly.
            if(priority <0)
                priority =0;
            else if(priority>myPriorityLevels - 1)
                priority =myPriorityLevels - 1;
            

            // Retries until the new node is linked; a link or tail move by another thread between
            // reads makes the checks fail, and the loop reads again.
            while (true)
            {
                fLinkedNode secondElt = myTails[priority];
                fLinkedNode firstElt = secondElt.next;

                // Rereads the tail so that a pair read while another put moved the tail is
                // discarded.
                if (secondElt == myTails[priority])
                {
                    if (firstElt == null)
                    {
                        // Links the node only if the tail's next is still null; a null return
                        // means this thread made the link.
                        if (System.Threading.Interlocked.CompareExchange(ref (secondElt.next),
                                                                          newNode,
                                                                          firstElt) == null)
                        {
                            // Swings the tail to the new node. If this fails, another thread has
                            // already advanced the tail, so the result is ignored.
                            System.Threading.Interlocked.CompareExchange(ref (myTails[priority]),
                                                                          newNode,
                                                                          secondElt);
                            break;
                        }
                    }
                    else
                    {
                        // The tail lags behind a node that another put linked; moving it forward
                        // first lets this put make progress.
                        System.Threading.Interlocked.CompareExchange(ref (myTails[priority]),
                                                                      firstElt,
                                                                      secondElt);

                    }
                }
            }

            // Counted after linking, so size() can briefly miss an element that is already visible
            // to pop.
            System.Threading.Interlocked.Increment(ref putCount);
        }
		
		
		/// <summary> Pops or removes an object from the front of the queue.  The value returned is the object at the head of the queue.  This wil also
        ///           return null if there are no objects in the queue.
		/// 
		/// </summary>
		/// <returns> fPrioritized - Will returns null if no objects exist in the queue
		/// 
		/// </returns>
        public com.lanritro.foundation.fbase.fPrioritized pop()
        {
            // A node recorded by top() is handed out directly. Its level's head moves to that
            // node, making it the sentinel, so it leaves the level. The level is recomputed from
            // the value's priority with the same clamping as put.
            if (myPreviousTop != null)
            {
                fbase.fPrioritized data = myPreviousTop.value;
                int priority = data.getPriority();
                if (priority < 0)
                    priority = 0;
                else if (priority > myPriorityLevels - 1)
                    priority = myPriorityLevels - 1;
                myHeads[priority] = myPreviousTop;
                myPreviousTop = null;
                pullCount++;
                return data;
            }

            // Scans from the highest level down; with 3 levels and elements only at levels 0 and
            // 2, level 2 is served first.
            for (int i = myPriorityLevels - 1; i >= 0; i--)
            {
                fbase.fPrioritized data = pop(i);
                if (data != null)
                {
                    pullCount++;
                    return data;
                }
            }
            return null;
        }
		
        /// <summary>
        /// Removes the oldest element of one level, or returns null when that level is empty. It
        /// does not change pullCount, which only pop() increments. priorityLevel must lie between 0
        /// and myPriorityLevels - 1.
        /// </summary>
        public com.lanritro.foundation.fbase.fPrioritized pop(int priorityLevel)
        { 
            while (true)
                {
                    fLinkedNode firstElt = myHeads[priorityLevel];
                    fLinkedNode secondElt = myTails[priorityLevel];
                    fLinkedNode next = firstElt.next;

                    if (firstElt == myHeads[priorityLevel])
                    {
                        // head == tail means either the level is empty or the tail lags behind a
                        // linked node, which this helps advance before retrying.
                        if (firstElt == secondElt)
                        {
                            if (next == null)
                                return null;
                            
                            System.Threading.Interlocked.CompareExchange(ref myTails[priorityLevel],
                                                                         next,
                                                                         secondElt);
                        }
                        else if (next != null)
                        {
                            // The first real node becomes the sentinel; its value is returned but
                            // stays referenced by that node.
                            myHeads[priorityLevel]=next;
                            return next.value;
                        }
                    }
                }            
        }

        /// <summary>
        /// Returns the value that pop() would return next without removing it, and stores its node
        /// for that pop(); returns null when every level is empty.
        /// </summary>
        public com.lanritro.foundation.fbase.fPrioritized top()
        {
            int pri = myPriorityLevels - 1;
            while (pri >= 0)
            {
                while (true)
                {
                    fLinkedNode firstElt = myHeads[pri];
                    fLinkedNode secondElt = myTails[pri];
                    fLinkedNode next = firstElt.next;

                    if (firstElt == myHeads[pri])
                    {
                        if (firstElt == secondElt)
                        {
                            if (next == null)
                                break;
                            
                            System.Threading.Interlocked.CompareExchange(ref myTails[pri],
                                                                         next,
                                                                         secondElt);
                        }
                        else
                        {
                            myPreviousTop = next;
                            if (myPreviousTop != null)
                                return myPreviousTop.value;
                        }
                    }
                }
                pri--;
            }
            return null;
        }
		
		/// <summary> Returns the number of elements in the queue.
		/// 
		/// </summary>
		/// <returns> int Size of the queue
		///        
		/// </returns>
		public int size()
		{
            // Puts minus pops, truncated to int.
            return (int)(System.Threading.Thread.VolatileRead(ref putCount) - pullCount);
		}
	}
	
}
