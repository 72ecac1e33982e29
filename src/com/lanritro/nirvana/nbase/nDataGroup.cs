using System;
using System.Text;
using System.Collections;
using System.Runtime.CompilerServices;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;
using com.lanritro.nirvana.nbase.events;
using com.lanritro.foundation.collections;
using com.lanritro.foundation.security;
using System.Collections.Generic;
namespace com.lanritro.nirvana.nbase
{




	/// <summary> The nirvana base data structures</summary>
	public class nDataGroup:nDataStream, fPrioritized
	{
		/// <summary>
		/// Children added with addStream, keyed by name; each name appears at most once per map, so
		/// a second child with the same name cannot be added alongside the first.
		/// </summary>
		private fSortedList<string, nDataStream> myMap; // Tree that will contain all of my children
		/// <summary>
		/// Children added with addSnoopStream, kept apart from myMap; they are counted only by
		/// getAllStreams and totalAllChildren, and are written after myMap's children by
		/// writeExternal.
		/// </summary>
		private fSortedList<string, nDataStream> mySnoopMap; // Tree that will contain all of my children
		private fSortedList<string, fAclEntry> myPublishers;
		private fSortedList<string, fBaseConnection> myRegisteredListeners;
		private fSortedList<Object, nPublished> mySnapshotEvents;
		/// <summary>
		/// Set only through the nDataGroup(bool) constructor; getClone copies it.
		/// </summary>
		private bool IsGlobal; // Is this the root realm, if so we dont need to use globaly unique channelnames
		private bool hasChanged;
		private bool hasSnoopChanged;
		private bool isWriteLocked;
		private bool enableMulticast;
		private bool mergeEvents;
		private long myConflationInterval;
		private long myID;
		/// <summary>
		/// Cached leaf lists rebuilt lazily when hasChanged or hasSnoopChanged is set; callers get
		/// the cached array, so changes since the last rebuild show only on the next get call.
		/// </summary>
		private nDataStream[] myEndNodes;
		private nDataStream[] myAllEndNodes;
		/// <summary>
		/// Packed into the high four bits of the serialized flag byte, so only values 0 to 15
		/// survive writeExternal and readExternal.
		/// </summary>
		private int myPriority = 4;
		protected nDataGroupStatus myStatus;
		
		//Constructor for normal data group that will be created by a user
		public nDataGroup():base("", "")
		{
			setup();
		}
		//constructor for the auto created garbage collection channel - not part of the hirarchy of channels
		public nDataGroup(bool isDefault):base("", "")
		{
			// Only this constructor creates myStatus; groups built with the default constructor or
			// by readExternal keep it null.
			setup(isDefault);
			setupStats();
		}
		private void  setup(bool isDefault)
		{
			IsGlobal = isDefault;
			setup();
		}
		private void  setupStats()
		{
			if (myStatus != null)
			{
				return ;
			}
			myStatus = new nDataGroupStatus(this);
		}
		private void  setup()
		{
			myMap = new fSortedList<string, nDataStream>();
			mySnoopMap = new fSortedList<string, nDataStream>();
			myPublishers = new fSortedList<string, fAclEntry>();
			myRegisteredListeners = null;
			isWriteLocked = false;
			myConflationInterval = 0;
		}
		
		/// <summary> Gets a copy of this data grouo (without any child streams)</summary>
		/// <returns> The clone
		/// </returns>
		public nDataGroup getClone()
		{
			// The clone shares the same child, listener and publisher objects; only the maps are
			// new, so adding or removing on one group does not touch the other's maps.
			nDataGroup newGrp = new nDataGroup();
			newGrp.myName = myName;
			newGrp.mySubject = mySubject;
			newGrp.myID = myID;
			newGrp.IsGlobal = IsGlobal;
			newGrp.myRealmName = myRealmName;
			if (myRegisteredListeners != null)
			{
				newGrp.myRegisteredListeners = new fSortedList<string, fBaseConnection>();
				
				foreach(string sKey in myRegisteredListeners.Keys)
				{
					fBaseConnection obj = myRegisteredListeners.find(sKey);
					newGrp.myRegisteredListeners.Add(sKey, obj);
				}
			}
			
			foreach(string sKey in myPublishers.Keys)
			{
				fAclEntry oAcl = myPublishers.find(sKey);
				newGrp.myPublishers.Add(sKey, oAcl);
			}
			
			foreach(string name in myMap.Keys)
			{
				nDataStream obj = myMap.find(name);
				newGrp.myMap.Add(name, obj);
			}
			
			foreach(string name in mySnoopMap.Keys)
			{
				nDataStream obj = mySnoopMap.find(name);
				newGrp.mySnoopMap.Add(name, obj);
			}
			
			// Snapshot events, priority and the multicast flag are not copied, so the clone starts
			// with defaults for them.
			newGrp.isWriteLocked = false;
			newGrp.mergeEvents = mergeEvents;
			newGrp.myConflationInterval = myConflationInterval;
			return newGrp;
		}
		/// <summary> Get a snapshot event</summary>
		/// <param name="key">     The unique id/selector
		/// </param>
		/// <returns> The published event
		/// </returns>
		public nPublished getSnapshotEvent(Object key)
		{
			if (mySnapshotEvents != null)
			{
				return mySnapshotEvents[key];
			}
			return null;
		}
		
		/// <summary> Add a snapshot to the data stream</summary>
		/// <param name="key">  The unique id/selector
		/// </param>
		/// <param name="pub">  The event
		/// </param>
		public void  addSnapshotEvent(Object key, nPublished pub)
		{
			// Only add, replace and delete lock the group; get does not, so it can run
			// alongside a change.
			lock (this)
			{
				if (mySnapshotEvents == null)
				{
					mySnapshotEvents = new fSortedList<Object, nPublished>();
				}
				mySnapshotEvents.Add(key, pub);
			}
		}
		
		/// <summary> Remove a snapshot from the data stream</summary>
		/// <param name="key">  The unique Id/selector
		/// </param>
		/// <returns> The published event that was removed or NULL if it was not found
		/// </returns>
		public nPublished delSnapshotEvent(Object key)
		{
			lock (this)
			{
				if (mySnapshotEvents != null)
				{
					nPublished ret = mySnapshotEvents[key];
					mySnapshotEvents.Remove(key);
					return ret;
				}
			}
			return null;
		}
		
		/// <summary> Add a snapshot to the data stream, this will remove any existing snapshot
		/// with the same key
		/// 
		/// </summary>
		/// <param name="key">  The unique id/selector
		/// </param>
		/// <param name="pub">  The event
		/// </param>
		public void  replaceSnapshotEvent(Object key, nPublished pub)
		{
			lock (this)
			{
				if (mySnapshotEvents != null)
				{
					// Storing the same event instance again is a no-op.
					if (mySnapshotEvents[key] == pub)
					{
						return ;
					}
                    mySnapshotEvents.Remove(key);
				}
				else
				{
					mySnapshotEvents = new fSortedList<Object, nPublished>();
				}
				mySnapshotEvents.Add(key, pub);
			}
		}
		
		/// <summary> Retrieve all the snapshot events from the data stream</summary>
		/// <returns> The list of events
		/// </returns>
		public nPublished[] getEvents()
		{
			if (mySnapshotEvents == null)
			{
				return new nPublished[0];
			}
			nPublished[] events = new nPublished[mySnapshotEvents.Count];
			int k = 0;
            foreach (var e in mySnapshotEvents.Values)
			{
				events[k] = e;
				k++;
			}
			return events;
		}
		
		public new virtual void close()
		{
			myMap.Clear();
			mySnoopMap.Clear();
			myPublishers.Clear();
			if(myRegisteredListeners != null)
				myRegisteredListeners.Clear();
			if(mySnapshotEvents != null)
				mySnapshotEvents.Clear();
			base.close();
		}
		
		/// <summary> Get the unique id of this channel</summary>
		/// <returns> The unique id
		/// </returns>
		public virtual long getID()
		{
			return myID;
		}
		
		public long getConflationInterval()
		{
			return myConflationInterval;
		}
		
		public void setConflationInterval(long conflationInterval)
		{
			myConflationInterval = conflationInterval;
		}
		
		public bool isMergeEvents()
		{
			return mergeEvents;
		}
		
		public void  setMergeEvents(bool mergeEvents)
		{
			this.mergeEvents = mergeEvents;
		}
		
		public bool isEnableMulticast()
		{
			return enableMulticast;
		}
		
		public void  setEnableMulticast(bool enableMulticast)
		{
			this.enableMulticast = enableMulticast;
		}
		
		/// <summary> Add a data stream child</summary>
		/// <param name="sub">The data stream
		/// </param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public virtual void  addStream(nDataStream sub)
		{
			// Only direct self-insertion is refused; a longer cycle through other groups is not
			// checked here.
			if(sub == this)
			{
                throw new Exception("Can not add data group to itself");
            }
			
			// The group's own usage count rises only when its first child arrives, and delStream
			// lowers it when the last one leaves, so a group counts as used once while it has any
			// children.
			int iPreviousCount = myMap.Count;
			myMap.Add(sub.Name, sub);
			hasChanged = true;
			sub.incrementUsage();
			if (hasChanged && iPreviousCount == 0)
			{
				incrementUsage();
			}
		}
		/// <summary> Add a data stream child</summary>
		/// <param name="sub">The data stream
		/// </param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void  addSnoopStream(nDataStream sub)
		{
			if(sub == this)
			{
				throw new nException("Can not add data group to itself");
			}
			
			// Refuses to add a group that already holds this group as a snoop child, which would
			// form a two-step loop.
			if ((sub is nDataGroup) && ((nDataGroup)sub).mySnoopMap.find(Name) != null)
			{
				throw new Exception("Cannot add a parent data group to a child data group");
			}

			int iPreviousCount = mySnoopMap.Count;
			mySnoopMap.Add(sub.Name, sub);
			hasSnoopChanged = true;
			sub.incrementUsage();
			if (hasSnoopChanged && iPreviousCount == 0)
			{
				incrementUsage();
			}
		}
		/// <summary> Remove a data stream child</summary>
		/// <param name="name">  The name of the data strem
		/// </param>
		/// <returns> The data stream that was removed or NULL if not found
		/// </returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public virtual nDataStream delStream(string name)
		{
			int iPreviousCount = myMap.Count;
			nDataStream del = myMap.find(name);
			if (del != null)
			{
				myMap.Remove(name);
				del.decrementUsage();
			}
			// hasChanged may already be true from an earlier change, so the usage count is
			// lowered only when a child was actually removed.
			hasChanged = hasChanged || (del != null);
			if (del != null && iPreviousCount == 1)
			{
				decrementUsage();
			}
			return del;
		}
		/// <summary> Remove a data stream child</summary>
		/// <param name="name">  The name of the data strem
		/// </param>
		/// <returns> The data stream that was removed or NULL if not found
		/// </returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public nDataStream delSnoopStream(string name)
		{
			int iPreviousCount = mySnoopMap.Count;
			nDataStream del = mySnoopMap.find(name);
			if (del != null)
			{
				mySnoopMap.Remove(name);
				del.decrementUsage();
			}
			hasSnoopChanged = hasSnoopChanged || (del != null);
			if (del != null && iPreviousCount == 1)
			{
				decrementUsage();
			}
			return del;
		}
		/// <summary> Replace a data stream child</summary>
		/// <param name="sub">The data stream string
		/// </param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void  replaceStream(nDataStream sub)
		{
			// Unlike addStream, usage counts are left as they are, and no self-insertion check is
			// made.
			myMap.Remove(sub.Name);
			myMap.Add(sub.Name, sub);
			hasChanged = true;
		}
		
		public virtual void  addListener(string id, fBaseConnection con)
		{
			if (myRegisteredListeners == null)
			{
				myRegisteredListeners = new fSortedList<string, fBaseConnection>();
			}
			myRegisteredListeners.Add(id, con);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		public virtual void  delListener(string id)
		{
			if (myRegisteredListeners == null)
			{
				return ;
			}
			myRegisteredListeners.Remove(id);
		}
		public void  resetStreams()
		{
            foreach (var sub in new List<nDataStream>(myMap.Values))
			{
				if (!(sub is nDataGroup))
				{
					// Removes entries from myMap while enumerating a copy of its values.
					myMap.Remove(sub.Name);
				}
			}
		}
		
		public virtual IEnumerable<fBaseConnection> getListeners()
		{
			if (myRegisteredListeners == null)
			{
				// Returns null, not an empty sequence, when no listener has been added.
				return null;
			}
			return myRegisteredListeners.Values;
		}
		
		public virtual void  addPublisher(string sub)
		{
			// A second add under the same subject string tries to insert a duplicate key into
			// myPublishers.
			myPublishers.Add(sub, new fAclEntry(new fSubject(sub), 0));
		}
		
		public virtual string delPublisher(string name)
		{
			fAclEntry del = myPublishers.find(name);
			if (del != null)
			{
				myPublishers.Remove(name);
				return del.getSubject().ToString();
			}
			return null;
		}
		/// <summary> Get a data strem contained in this group</summary>
		/// <param name="name">  The name of the data stream
		/// </param>
		/// <returns> The data stream with this name or NULL if not found
		/// </returns>
		public virtual nDataStream get(string name)
		{
			return myMap.find(name);
		}
		
		public nDataStream getSnoop(string name)
		{
			return mySnoopMap.find(name);
		}
		
		/// <summary> Get a list of all the child names</summary>
		/// <returns> The list of names
		/// </returns>
		public virtual IEnumerable<string> keys()
		{
			return myMap.Keys;
		}
		public virtual IEnumerable<string> snoopKeys()
		{
			return mySnoopMap.Keys;
		}
		
		/// <summary> Get a list of all the child streams</summary>
		/// <returns> The list of streams
		/// </returns>
		public virtual IEnumerable<nDataStream> values()
		{
			return myMap.Values;
		}
		public virtual IEnumerable<nDataStream> snoopValues()
		{
			return mySnoopMap.Values;
		}
		public virtual nDataStream[] getAllStreams()
		{
			// Rebuilds both lists, since rebuilding the all-nodes list clears hasChanged as well.
			if (hasChanged || hasSnoopChanged)
			{
				createEndNodes();
				createAllEndNodes();
			}
			return myAllEndNodes;
		}
		
		/// <summary> Get a list of all the end nodes in this datagroup</summary>
		/// <returns> The list of names
		/// </returns>
		public virtual nDataStream[] getStreams()
		{
			if (hasChanged || hasSnoopChanged)
			{
				createEndNodes();
				createAllEndNodes();
			}
			return myEndNodes;
		}
		
		public void  setChanged(bool changed)
		{
			hasChanged = changed;
		}
		
		/// <summary> Get the number of child streams</summary>
		/// <returns> The number of child streams
		/// </returns>
		public virtual int children()
		{
			return myMap.Count;
		}
		
		/// <summary> get the total of all child streams and their child streams etc</summary>
		/// <returns> The total number of children
		/// </returns>
		public virtual int totalChildren()
		{
			// Counts every direct child, groups included, and then adds the counts inside each
			// nested group; a group's own entry and its contents are both counted.
			int iChildren = System.Linq.Enumerable.Count(myMap.Values);
			foreach(string sKey in myMap.Keys)
			{
				nDataStream oStream = get(sKey);
				if (oStream is nDataGroup)
				{
					iChildren += ((nDataGroup)oStream).totalChildren();
				}
			}
			
			return iChildren;
		}
		
		public int totalAllChildren()
		{
			int iChildren = System.Linq.Enumerable.Count(mySnoopMap.Values);
			IEnumerable<String> enumerable = snoopKeys();

			foreach(string sKey in enumerable)
			{
				nDataStream oStream = getSnoop(sKey);
				if (oStream is nDataGroup)
				{
					iChildren += ((nDataGroup) oStream).totalAllChildren();
				}
			}

            iChildren += System.Linq.Enumerable.Count(myMap.Values);
			enumerable = keys();

			foreach(string sKey in enumerable)
			{
				nDataStream oStream = get(sKey);
				if (oStream is nDataGroup)
				{
					iChildren += ((nDataGroup) oStream).totalAllChildren();
				}
			}

			return iChildren;
		}
		
		private void  createEndNodes()
		{
			fSortedList<string, nDataStream> leafs = new fSortedList<string, nDataStream>();
			createEndNodes(leafs, false);
			myEndNodes = new nDataStream[leafs.Count];
			IEnumerator<nDataStream> itt = leafs.Values.GetEnumerator();
			int k = 0;
			while (itt.MoveNext())
			{
				myEndNodes[k] = itt.Current;
				k++;
			}
			hasChanged = false;
		}
		
		private void  createAllEndNodes()
		{
			fSortedList<string, nDataStream> leafs = new fSortedList<string, nDataStream>();
			createEndNodes(leafs, true);
			myAllEndNodes = new nDataStream[leafs.Count];
			IEnumerator<nDataStream> itt = leafs.Values.GetEnumerator();
			int k = 0;
			while (itt.MoveNext())
			{
				myAllEndNodes[k] = itt.Current;
				k++;
			}
			hasSnoopChanged = false;
			hasChanged = false;
		}
		
		/// <summary>
		/// Collects non-group streams from the whole subtree, keyed by name, so a leaf reachable by
		/// two paths appears once; when isAll is true, snoop children are visited before normal
		/// ones.
		/// </summary>
		private void  createEndNodes(fSortedList<string, nDataStream> vec, bool isAll)
		{
			if (isAll && mySnoopMap.Count > 0)
			{
				foreach (nDataStream sub in snoopValues())
				{
					if (sub is nDataGroup)
					{
						((nDataGroup) sub).createEndNodes(vec, isAll);
					}
					else if (vec.find(sub.Name) == null)
					{
						vec.Add(sub.Name, sub);
					}
				}
			}
			foreach (nDataStream sub in values())
			{
				if (sub is nDataGroup)
				{
					((nDataGroup) sub).createEndNodes(vec, isAll);
				}
				else if (vec.find(sub.Name) == null)
				{
					vec.Add(sub.Name, sub);
				}
			}
		}
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			dump(sb);
			return sb.ToString();
		}
		private void  dump(StringBuilder sb)
		{
			dump(sb, Name);
		}
		/// <summary>
		/// Writes one line per descendant as its dotted path from this group's name, for example
		/// Name.a then Name.a.b.
		/// </summary>
		private void  dump(StringBuilder sb, string path)
		{
			IEnumerable<String> enumerable = keys();

			foreach(string sKey in enumerable)
			{
				nDataStream oStream = get(sKey);
				if (oStream is nDataGroup)
				{
					sb.Append(path).Append(".").Append(oStream.Name).Append("\n");
					((nDataGroup) oStream).dump(sb, path + "." + oStream.Name);
				}
				else
				{
					sb.Append(path).Append(".").Append(oStream.Name).Append("\n");
				}
			}
		}
		
		/// <summary> Write this object to an output stream</summary>
		/// <param name="eos">The output stream
		/// </param>
		public override void  writeExternal(fEventOutputStream eos)
		{
			base.writeExternal(eos);
			eos.writeLong(myID);
			// The count covers both maps; normal children go first, then snoop children, which are
			// marked as snoop so readExternal can sort them back by isSnoop.
			eos.writeInt(myMap.Count + mySnoopMap.Count);
			IEnumerable<String> enumerable = keys();
			foreach(string sKey in enumerable)
			{
				nDataStream oStream = get(sKey);
				eos.writeBoolean(oStream is nDataGroup);
				oStream.writeExternal(eos);
			}
			
		
			IEnumerable<string> oSnoopKey = snoopKeys();
				
			foreach(string sKey in oSnoopKey)
			{
				nDataStream oStream = getSnoop(sKey);
				// Writing changes the child itself by setting its snoop flag.
				oStream.setSnoop(true);
				eos.writeBoolean(oStream is nDataGroup);
				oStream.writeExternal(eos);
			}
			
			// Flag byte layout: bit 0 merge events, bit 1 multicast, bits 4 to 7 priority; for
			// example merge on, multicast off, priority 4 gives 1 + 64 = 65.
			byte bFlag = 0;
			if (mergeEvents)
			{
				bFlag = 1;
			}
			if (enableMulticast)
			{
				bFlag += 2;
			}
			bFlag += (byte) (myPriority << 4);
			eos.writeByte(bFlag);
			eos.writeLong(myConflationInterval);
			eos.writeInt(myPublishers.Count);
			for (int i = 0; i < myPublishers.Count; i++)
			{
				fAclEntry e = myPublishers.Values[i];
				e.writeExternal(eos);
			}
		}
		/// <summary> Read the contents of this object from an input stream</summary>
		/// <param name="eis">The input stream
		/// </param>
		public override void  readExternal(fEventInputStream eis)
		{
			base.readExternal(eis);
			myID = eis.readLong();
			int iStreams = eis.readInt();
			for (int i = 0; i < iStreams; i++)
			{
				bool bIsGrp = eis.readBoolean();
				nDataStream oStream = null;
				if (bIsGrp)
				{
					oStream = new nDataGroup();
				}
				else
				{
					oStream = new nDataStream();
				}
				oStream.readExternal(eis);
				// Any failure to add a child, such as a duplicate name, drops that child and
				// carries on reading, so the stream stays in step.
				try
				{
					if (oStream.isSnoop() || oStream.isAdmin())
					{
						addSnoopStream(oStream);
					}
					else
					{
						addStream(oStream);
					}
				}
				catch (System.Exception)
				{
				}
			}
			byte bFlag = eis.readByte();
			mergeEvents = (bFlag & 1) != 0;
			enableMulticast = (bFlag & 2) != 0;
			myConflationInterval = eis.readLong();
			// Reads priority from the high four bits of the flag byte; writeExternal stores it
			// there.
			myPriority = (bFlag >> 4) & 0x0000000F;
			int iSize = eis.readInt();
			for (int i = 0; i < iSize; i++)
			{
				fAclEntry oEntry = new fAclEntry();
				oEntry.readExternal(eis);
				myPublishers.Add(oEntry.getSubject().ToString(), oEntry);
			}
		}
		
		public virtual bool containsPublisher(string sub)
		{
			return myPublishers.ContainsKey(sub);
		}
		
		public virtual bool isGlobal()
		{
			return IsGlobal;
		}
		
		public int getPriority()
		{
			return myPriority;
		}

        public void setPriority(int newPriority)
        {
            myPriority = newPriority;
        }
	}
}
