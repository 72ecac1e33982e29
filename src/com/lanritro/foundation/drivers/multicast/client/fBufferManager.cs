/*
 * Reorders incoming multicast buffers by id and passes them to the stream handler in sequence.
 * Buffers that arrive early wait in a fixed-size backlog array until the gap before them fills.
 * push delivers the expected id, drains any consecutive ids already held, stores later ids and
 * counts older ids as duplicates. getMissingOffset and getMissing describe the current gap for a
 * retransmission request, as a base id plus a bitmap in which bit i stands for id base+i. Shared
 * state is guarded by lock(this), and callers may take the same lock to group several calls.
 */
using System;
using System.Collections;

namespace com.lanritro.foundation.drivers.multicast.client
{

	using com.lanritro.foundation.drivers.multicast;

	using System;
	using System.Collections;

	using fBuffer		= com.lanritro.foundation.drivers.multicast.fBuffer;
	using fMulticastConstants = com.lanritro.foundation.drivers.multicast.fMulticastConstants;
	
	internal class fBufferManager
	{
		private readonly fBufferStreamHandler myStream;
		/// <summary>
		/// Next id the stream handler should receive; it stays -1 until the first push adopts the
		/// arriving id.
		/// </summary>
		private long myExpectedId = - 1;
		/// <summary>
		/// Id held in myArray slot 0, or -1 when there is no backlog; slot i holds id
		/// myBufferIdx+i.
		/// </summary>
		private long myBufferIdx = - 1;
		/// <summary>
		/// Count of occupied slots in myArray; getMissing instead seeds it with the gap length when
		/// it creates an empty backlog.
		/// </summary>
		private int myBufSize;
		private fBuffer[] myArray;
		private readonly fBufferSynchronisation myListener;
		private bool inSync;
		/// <summary>
		/// Highest id seen so far, while myLatestMulticastedId is the id of the most recent push or
		/// the value given to setLatestBufferId.
		/// </summary>
		private long myMaxId;
		private long myLatestMulticastedId;
		private int myMissedBuffers;
		private int myDuplicateBuffers;
		private int myReceivedBuffers;
		private bool isClosed;
		/// <summary>
		/// Length of every backlog array, so an id at or beyond myBufferIdx+myBacklogSize cannot be
		/// held without rebasing.
		/// </summary>
		private readonly int myBacklogSize;
		
		
		public fBufferManager(fBufferStreamHandler mis, fBufferSynchronisation listener, int backlogSize) : base()
		{
			myStream = mis;
			myListener = listener;
			inSync = false;
			myMaxId = - 1;
			myLatestMulticastedId = - 1;
			myMissedBuffers = 0;
			myDuplicateBuffers = 0;
			myExpectedId = - 1;
			myArray = null;
			myBufSize = 0;
			myReceivedBuffers = 0;
			myBufferIdx = - 1;
			myBacklogSize = backlogSize;
			this.isClosed = false;
		}
		
		/// <summary>
		/// Returns to the state of a new manager, keeping the closed flag and backlog size, and
		/// tells the listener. store calls this after an overrun while already holding the lock,
		/// which works because C# locks are re-entrant for the owning thread.
		/// </summary>
		public void reset()
		{
			lock (this)
			{
				inSync = false;
				myMaxId = - 1;
				myLatestMulticastedId = - 1;
				myMissedBuffers = 0;
				myDuplicateBuffers = 0;
				myExpectedId = - 1;
				myArray = null;
				myBufSize = 0;
				myReceivedBuffers = 0;
				myBufferIdx = - 1;
				myListener.reset();
			}
		}
		
		public long getExpectedId()
		{
			long ret;
			lock (this)
			{
				ret = myExpectedId;
			}
			return ret;
		}

		/// <summary>
		/// Returns the first id to request again: 0 once closed, myExpectedId when there is no
		/// backlog but the latest id is not yet delivered, and otherwise myBufferIdx, which is -1
		/// when nothing is missing.
		/// </summary>
		public long getMissingOffset()
		{
			if (isClosed)
				return 0;
			lock (this)
			{
				if (myArray != null)
				{
					// An empty slot 0 means the base lags behind, so the array is rebased with
					// slot 0 at myExpectedId and recounted; e.g. base 10 and expected 13 copy
					// slots 3 onward to slot 0 onward. If nothing is left, the backlog is dropped.
					if(myArray[0] == null)
					{
						fBuffer[] tmp = myArray;
						myArray = new fBuffer[myBacklogSize];
						int wp = (int) (myExpectedId - myBufferIdx);
						Array.Copy(tmp, wp, myArray, 0, tmp.Length - wp);
						myBufferIdx = myExpectedId;
						myBufSize = 0;
						foreach( fBuffer buf in myArray)
						{
							if(buf != null)
							{
								myBufSize++;
							}
						}
						if(myBufSize==0)
						{
							myBufferIdx = -1;
							myArray = null;
						}
					}
				}
				if (myBufferIdx == - 1L && myExpectedId <= myLatestMulticastedId)
				{
					return myExpectedId;
				}
				return myBufferIdx;
			}
		}
		
		/// <summary>
		/// Builds the request bitmap relative to myBufferIdx. With no backlog and expected equal to
		/// the latest id, only bit 0 is set; otherwise an empty backlog based at myExpectedId is
		/// created, and from then on isMissingPacket reports true.
		/// </summary>
		public BitArray getMissing()
		{
			lock (this)
			{
				if (myArray == null)
				{
					if (myExpectedId == myLatestMulticastedId)
					{
						BitArray ret = new BitArray(myBacklogSize);
						ret.Set(0, true);
						return ret;
					}
					myArray = new fBuffer[myBacklogSize];
					myBufferIdx = myExpectedId;
					myBufSize = 0;
					if (myExpectedId < myLatestMulticastedId)
					{
						myBufSize = (int) (myLatestMulticastedId - myExpectedId);
					}
				}
				
				BitArray tmp = new BitArray(myArray.Length);
				// add 1 to array to ensure we send the keepalive back
				tmp.Set(0, true);
				int wp = (int) (myExpectedId - myBufferIdx);
				// The scan stops at myMaxId; when that offset comes out as -1, the bound is taken
				// from the latest id instead.
				int max = (int) (myMaxId - myBufferIdx);
				if (max == -1)
				{
					max = (int) (myLatestMulticastedId - myBufferIdx) + 1;
				}
				// Marks each empty slot and stops once myBufSize occupied slots have been passed.
				// Example: base 10, expected 10, ids 12 and 13 held, max id 13, so max is 3; bits
				// 0 and 1 are set for ids 10 and 11, and the scan ends before slot 3.
				for (int rem = 0; rem < myBufSize && wp < myArray.Length && wp < max; wp++)
				{
					if (myArray[wp] == null)
					{
						tmp.Set(wp, true);
					}
					else
					{
						rem++;
					}
				}
				return tmp;
			}
		}
		
		public int getQueueSize()
		{
			return myStream.getBufferSize();
		}
		
		/// <summary>
		/// False until an id has been received and an expected id is known. True whenever a backlog
		/// exists, or when the latest id is not yet delivered, e.g. after setLatestBufferId moves
		/// it ahead.
		/// </summary>
		public bool isMissingPacket()
		{
			lock (this)
			{
				if (myLatestMulticastedId == - 1 || myExpectedId == - 1) 
					return false;
				else if (myArray != null)
					return true;
				else
				{
					if (myExpectedId < myLatestMulticastedId && fMulticastConstants.sDebug)
					{
						fMulticastConstants.log("Expected : " + myExpectedId + " " + myLatestMulticastedId);
					}
					return myExpectedId <= myLatestMulticastedId;
				}
			}
		}
		
		/// <summary>
		/// Delivers at once without comparing the id to myExpectedId, which is simply incremented;
		/// the closed flag is not checked here.
		/// </summary>
		public void pushNoWait(fBuffer buf)
		{
			lock (this)
			{
				myReceivedBuffers++;
				myLatestMulticastedId = buf.getId();
				if (buf.getId() > myMaxId)
				{
					myMaxId = buf.getId();
				}
				myExpectedId++;
				myStream.push(buf);
				if (!inSync)
				{
					inSync = true;
					myListener.buffersInSync();
				}
			}
		}

		/// <summary>
		/// Example: expected is 10, and ids 12 then 11 arrive and are stored in slots 2 and 1. When
		/// 10 arrives it is delivered, lookup drains 11 and 12 and drops the emptied backlog, and
		/// expected becomes 13.
		/// </summary>
		public void push(fBuffer buf)
		{
			if(isClosed)
			{
				return;
			}
			lock (this)
			{
				myReceivedBuffers++;
				if (myExpectedId == - 1)
				{
					myExpectedId = buf.getId();
				}
				myLatestMulticastedId = buf.getId();
				
				// A resend of the id just delivered marks the stream in sync if it was not
				// already; any other id below expected only counts as a duplicate.
				if (buf.getId() == myExpectedId - 1 && !inSync)
				{
					inSync = true;
					myListener.buffersInSync();
				}
				else if (buf.getId() < myExpectedId)
				{
					myDuplicateBuffers++;
				}
				else if (myArray != null)
				{
					// no point updating endpoint unless we are beyond last expected packet and array is building up
					if (buf.getId() > myMaxId)
					{
						myMaxId = buf.getId();
					}
					if (buf.getId() == myExpectedId)
					{
						do 
						{
							myStream.push(buf);
							myExpectedId++;
							buf = lookup(myExpectedId);
						}
						while (buf != null);
						// The drain stopped at a gap while ids are still held, so the array is
						// rebased to keep slot 0 at myExpectedId. Held entries move with it, so
						// myBufSize stays correct.
						if (myBufSize != 0)
						{
							// need array operation to shift everything to the right
							fBuffer[] tmp = myArray;
							myArray = new fBuffer[myBacklogSize];
							int wp = (int) (myExpectedId - myBufferIdx);
							Array.Copy(tmp, wp, myArray, 0, tmp.Length - wp);
							myBufferIdx = myExpectedId;
						}
					}
					else
					{
						store(buf);
					}
				}
				else{
					if (buf.getId() > myMaxId)
					{
						myMaxId = buf.getId();
					}
					if (buf.getId() == myExpectedId)
					{
						myExpectedId++;
						myStream.push(buf);
						if (!inSync)
						{
							inSync = true;
							myListener.buffersInSync();
						}
					}
					else if (buf.getId() > myExpectedId)
					{
						store(buf);
					}
				}
			}
		}
		
		/// <summary>
		/// Places an early id at slot id-myBufferIdx. An id older than the base is ignored, and a
		/// slot that is already filled keeps its first buffer.
		/// </summary>
		private void  store(fBuffer buf)
		{
			if (myArray == null)
			{
				myArray = new fBuffer[myBacklogSize];
				myBufferIdx = myExpectedId;
				myBufSize = 0;
			}
			int wp = (int) (buf.getId() - myBufferIdx);
			// The id lies beyond the window. This scan discards entries already delivered,
			// delivers an entry equal to expected, and notes whether any later entry remains.
			if (wp >= myArray.Length)
			{
				bool backlog = false;
				for (int i=0; i < myArray.Length;i++)
				{
					if(myArray[i] != null)
					{
						if(myArray[i].getId() < myExpectedId)
						{
							myArray[i] = null;
						}
						else if(myArray[i].getId() == myExpectedId)
						{
							if(fMulticastConstants.sDebug)
							{
								fMulticastConstants.log("Found expected Event at "+i+" rebuilding store....");
							}
							myExpectedId++;
							myStream.push(myArray[i]);
							myArray[i] = null;
						}
						else
						{
							backlog = true;
						}
					}
				}
				if(!backlog)
				{
					myArray = new fBuffer[myBacklogSize];
					myBufferIdx = myExpectedId;
					myBufSize = 0;
					wp = 0;
				}
				// A fresh array has no entries, so this pass finds one only when the scan above
				// kept a later entry. In that case the backlog cannot be rebased, so the stream is
				// told of an overrun.
				bool foundPins = false;
				for(int i=0; i < myArray.Length;i++)
				{
					if(myArray[i] != null)
					{
						if(fMulticastConstants.sDebug)
						{
							fMulticastConstants.log("ID: "+myArray[i].getId()+" at "+i);
						}
						foundPins = true;
					}
				}
				// With nothing held, the base moves to myExpectedId and the slot is computed once
				// more. Example: backlog 100, expected now 12 and id 115 give slot 103, still
				// outside the window, so the overrun path runs.
				if(!foundPins)
				{
					if(fMulticastConstants.sDebug)
					{
						fMulticastConstants.log("Resetting store...");
					}
					myBufferIdx = myExpectedId;
					myBufSize = 0;
					wp = (int) (buf.getId() - myBufferIdx);
					if (wp >= myArray.Length)
					{
						myStream.bufferOverRun();
						reset();
						return;
					}
				}
				else
				{
					if(fMulticastConstants.sDebug)
					{
						fMulticastConstants.log("Pulling Pin");
					}
					myStream.bufferOverRun();
					reset();
					return;
				}
			}
			if (wp < 0)
			{
				if(fMulticastConstants.sDebug)
				{
					fMulticastConstants.log("Index less then 0 "+wp);
				}
				return;
			}
			if (myArray[wp] == null)
			{
				myBufSize++;
				myArray[wp] = buf;
			}
		}
		
		/// <summary>
		/// Removes and returns the held buffer for bufNo. The backlog is dropped when it becomes
		/// empty or when bufNo lies past its end. An empty slot counts as missed, so each drain
		/// that stops at a gap adds one.
		/// </summary>
		private fBuffer lookup(long bufNo)
		{
			if (myArray != null)
			{
				int idx = (int) bufNo - (int) myBufferIdx;
				if (idx >= myArray.Length)
				{
					myArray = null;
					return null;
				}
				fBuffer ret = myArray[idx];
				if (ret != null)
				{
					myArray[idx] = null;
					myBufSize--;
					if (myBufSize == 0)
					{
						myArray = null;
						myBufferIdx = -1;
					}
				}
				else
				{
					myMissedBuffers++;
				}
				return ret;
			}
			return null;
		}

		public long getLatestBufferId()
		{
			return myLatestMulticastedId;
		}

		public void setLatestBufferId(long id)
		{
			myLatestMulticastedId = id;
		}

		public int getMissedBuffers()
		{
			return myMissedBuffers;
		}
		
		public int getDuplicateBuffers()
		{
			return myDuplicateBuffers;
		}
		
		public int getReceivedBuffers()
		{
			return myReceivedBuffers;
		}

		/// <summary>
		/// After this call, push ignores input and getMissingOffset returns 0.
		/// </summary>
		public void close()
		{
			isClosed = true;
			myArray = null;
		}	
	}
}
