using System;
using System.Collections.Generic;
using com.lanritro.foundation.fbase;
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// This class represents a registered event. A registered event will be resilient in case of failure as specified in the nirvana.cnf: Global\Events\AutoArchaicRegisteredEvents
    /// </summary>
    public class nRegisteredEvent
    {
        private nEventProperties myMainProps;
        private Dictionary<String, Object> myChangedProps;
        private byte[] myData;
        private string myTag;
        private string myKeyName;
        private object myKeyValue;
        private EventSink mySource;
        private bool isTransactional;
        private long myLastUpdate;

        /// <summary>
        /// Get the primary key name
        /// </summary>
        public string getPrimaryKeyName()
        {
            return myKeyName;
        }

        /// <summary>
        /// Get the primary key value
        /// </summary>
        public object getPrimaryKeyValue()
        {
            return myKeyValue;
        }

        /// <summary>
        /// Get the tag
        /// </summary>
        public string getTag()
        {
            return myTag;
        }

        /// <summary>
        /// Set the tag
        /// </summary>
        /// <param name="tag">A string with the new tag</param>
        public void setTag(string tag)
        {
            myTag = tag;
            myLastUpdate = fTimer.currentTimeMillis();
        }

        /// <summary>
        /// Get event properties
        /// </summary>
        /// <returns>The properties for this registered event</returns>
        public nEventProperties getProperties()
        {
            return myMainProps;

        }

        /// <summary>
        /// The byte[] with the data of the event
        /// </summary>
        /// <returns>The byte[] of the data</returns>
        public byte[] getData()
        {
            return myData;
        }

        /// <summary>
        /// Set the byte[] for the data of the event
        /// </summary>
        /// <param name="data">The new byte[] of data for the event</param>
        public void setData(byte[] data)
        {
            myData = data;
            myLastUpdate = fTimer.currentTimeMillis();
        }

        /// <summary>
        /// Returns the time in milliseconds since last change, if there are NO changes this will return zero
        /// </summary>
        /// <returns>The time in milliseconds since the last change</returns>
        public long timeSinceLastChange()
        {
            // myLastUpdate is -1 right after construction and after every commit, so no pending
            // change reads as zero elapsed time.
            if (myLastUpdate != -1)
            {
                return fTimer.currentTimeMillis() - myLastUpdate;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Return the size of the properties changed from last commit
        /// </summary>
        public int getChangeSize()
        {
            return myChangedProps.Count;
        }

        /// <summary>
        /// Commits the registered event and any added or removed properties, the event will be merged on the realm with the existing registered event.  
        /// When the registered event is committed the timings are reset to -1. Commit are the equivalent of replace false as per the nRegisteredEvent.commitChanges(Boolean Replace) method.
        /// </summary>
        public void commitChanges()
        {
            commitChanges(false);
        }

        /// <summary>
        /// Commits the registered event and any added or removed properties, the event will be merged on the realm with the existing registered event if Replace is false
        /// When the registered event is committed the timings are reset to -1. If Replace is true then the specified registered event will replace any existing one on the realm
        /// </summary>
        /// <param name="Replace">Set to true to replace the registered event on the realm or false to merge into existing registered event</param>
        public void commitChanges(bool Replace)
        {
            // Merge mode sends only the primary key and the changed paths; replace mode sends a
            // full copy of the main properties.
            nEventProperties props = new nEventProperties();
            lock (this)
            {
            if (!Replace)
            {
                // The key goes first so the realm can match the merge against the existing
                // registered event; an event built from a data group has no key name.
                if (myKeyName != null)
                {
                    addToProperties(props, myKeyName, myKeyValue);
                }
                foreach (String key in myChangedProps.Keys)
                {
                    processChanges(props, key, myChangedProps[key]);
                }
            }
            else
            {
                props.copy(myMainProps);
            }
            // The change set and timer are reset before publishing, so if the publish throws those
            // changes are not kept for a retry.
            myChangedProps.Clear();
            myLastUpdate = -1;
            }
            nConsumeEvent evt = null;
            evt = nConsumeEventFactory.create(myTag, props, myData, 0, true);
            // The factory can return an event without a header, and the merge and registered flags
            // need one to be set on.
            if (evt.getHeader() == null)
            {
                evt.setHeader(new nHeader());
            }
            // The merge flag is the inverse of Replace: false merges into the realm copy, true
            // overwrites it.
            evt.getHeader().setAllowMerge(!Replace);
            evt.getHeader().setRegistered(true);
            if (isTransactional)
            {
                mySource.publishTX(evt);
            }
            else
            {
                mySource.publish(evt);
            }
        }

        internal nDataGroup getDataGroup()
        {
            return mySource.myGroup;
        }

        /// <summary>
        /// Builds the same event as commitChanges without publishing it. Unlike commitChanges, the
        /// merge form carries no primary key entry.
        /// </summary>
        internal nConsumeEvent getChangedEvent(bool Replace)
        {
            nEventProperties props = new nEventProperties();
            lock (this)
            {
            if (!Replace)
            {
                foreach (String key in myChangedProps.Keys)
                {
                    processChanges(props, key, myChangedProps[key]);
                }
            }
            else
            {
                props.copy(myMainProps);
            }
            myChangedProps.Clear();
            myLastUpdate = -1;
            }
            nConsumeEvent evt = null;
            evt = nConsumeEventFactory.create(myTag, props, myData, 0, true);
            if (evt.getHeader() == null)
            {
                evt.setHeader(new nHeader());
            }
            evt.getHeader().setAllowMerge(!Replace);
            evt.getHeader().setRegistered(true);
            return evt;
        }

        /// <summary>
        /// The key is added before the listener is registered, so it is never recorded as a change.
        /// </summary>
        internal nRegisteredEvent(String keyName, Object val, nChannel source, bool isTx)
        {
            myKeyName = keyName;
            myKeyValue = val;
            myMainProps = new nEventProperties();
            myChangedProps = new Dictionary<String, Object>();
            mySource = new EventSink(source, this);
            isTransactional = isTx;
            myLastUpdate = -1;
            addToProperties(myMainProps, myKeyName, myKeyValue);
            // The empty root path makes every recorded change key start with "<>", for example
            // "<>price" or "<>quote<>bid".
            registerListener(myMainProps, "");
        }

        internal nRegisteredEvent(nDataGroup source)
        {
            myMainProps = new nEventProperties();
            myChangedProps = new Dictionary<String, Object>();
            mySource = new EventSink(source, this);
            isTransactional = false;
            myLastUpdate = -1;
            registerListener(myMainProps, "");
        }

        /// <summary>
        /// Turns a path key such as "&lt;&gt;quote&lt;&gt;bid" back into nested properties. The
        /// leading "&lt;&gt;" is removed, the first segment ("quote") becomes a nested property
        /// set, and the rest ("&lt;&gt;bid") recurses. Keys whose first marker is an indexed
        /// "&lt;n&gt;" rather than "&lt;&gt;" add nothing.
        /// </summary>
        private void processChanges(nEventProperties props, String key, Object val)
        {
            if (key.StartsWith("<>"))
            {
                key = key.Substring(2);
            }
            if (key.IndexOf("<") != -1 && key.IndexOf(">") != -1)
            {
                int index = key.IndexOf("<");
                if (index != -1 && index + 1 < key.Length && key[index + 1] == '>')
                {
                    String name = key.Substring(0, index);
                    object o = props.get(name);
                    // A nested set that is missing is created. An existing value that is not an
                    // nEventProperties leaves the change unapplied.
                    if (o == null)
                    {
                        nEventProperties newProps = new nEventProperties();
                        props.put(name, newProps);
                        processChanges(newProps, key.Substring(index), val);
                        return;
                    }
                    else if (o is nEventProperties)
                    {
                        processChanges((nEventProperties)o, key.Substring(index), val);
                        return;
                    }
                }
            }
            else
            {
                addToProperties(props, key, val);
            }
        }

        /// <summary>
        /// Attaches an UpdateListener to every nested set so that any change deep in the tree lands
        /// in myChangedProps under its full path. Array elements get an index path such as
        /// "&lt;2&gt;key".
        /// </summary>
        internal void registerListener(nEventProperties props, String path)
        {
            props.registerListener(new UpdateListener(path, this));
            IEnumerator<String> it = props.getKeysAsStrings();
            while (it.MoveNext())
            {
                String key = it.Current;
                Object o = props.get(key);
                if (o is nEventProperties)
                {
                    registerListener((nEventProperties)o, path + "<>" + key);
                }
                else if (o is nEventProperties[])
                {
                    nEventProperties[] propArray = (nEventProperties[])o;
                    for (int i = 0; i < propArray.Length; i++)
                    {
                        nEventProperties p = propArray[i];
                        registerListener(p, path + "<" + i + ">" + key);
                    }
                }
            }
        }

        internal void addToProperties(nEventProperties props, String key, Object val)
        {
            // Nested property sets go through put; other values are written straight to the
            // underlying dictionary.
            if (val is nEventProperties)
            {
                props.put(key, (nEventProperties)val);
                return;
            }
            else
            {
                props.myDictionary.put(key, val);
            }
        }

        #region internal classes
        /// <summary>
        /// Records each property change under its path. A later change to the same path replaces
        /// the earlier one, so only the last value per path is sent.
        /// </summary>
        private class UpdateListener : nEventPropertyChangeListener
        {
            public UpdateListener(String path, nRegisteredEvent rEvent)
            {
                myPath = path;
                myEvent = rEvent;
            }

            private String myPath;

            private nRegisteredEvent myEvent;

            public void added(String key, Object val, Object original)
            {
                // Setting a value equal to the current one is not a change. val must not be null
                // here, because Equals is called on it.
                if (val.Equals(original))
                {
                    return;
                }
                lock (myEvent)
                {
                    // Remove then Add acts as an overwrite, since Add throws on a duplicate key.
                    myEvent.myChangedProps.Remove(myPath + "<>" + key);
                    myEvent.myChangedProps.Add(myPath + "<>" + key, val);
                    // A newly added nested set is given its own listener so that edits inside it
                    // are tracked too.
                    if (val is nEventProperties)
                    {
                        ((nEventProperties)val).registerListener(new UpdateListener(myPath + "<>" + key, myEvent));                        
                    }
                    myEvent.myLastUpdate = fTimer.currentTimeMillis();
                }
            }

            public void deleted(String key)
            {
                lock (myEvent)
                {
                    // Deleting the primary key is never recorded, so a commit cannot remove it
                    // from the realm event.
                    if (key.Equals(myEvent.myKeyName))
                    {
                        return;
                    }
                    myEvent.myChangedProps.Remove(myPath + "<>" + key);
                    // A deletion travels as this marker value under the deleted path.
                    myEvent.myChangedProps.Add(myPath + "<>" + key, "<NRVUPD_KEY_DELETED>");
                    myEvent.myLastUpdate = fTimer.currentTimeMillis();
                }
            }
        }

        /// <summary>
        /// Sends events either to a channel or to a data group. Exactly one of the two is set,
        /// depending on the constructor used.
        /// </summary>
        private class EventSink
        {
            internal nChannel myChannel;
            internal nDataGroup myGroup;

            internal nRegisteredEvent myRegisteredEvent;

            public EventSink(nChannel channel, nRegisteredEvent regEvent)
            {
                myChannel = channel;
                myRegisteredEvent = regEvent;
            }

            public EventSink(nDataGroup group, nRegisteredEvent regEvent)
            {
                myGroup = group;
                myRegisteredEvent = regEvent;
            }

            public void publish(nConsumeEvent evt)
            {
                if (myChannel != null)
                {
                    myChannel.publish(evt);
                }
                else
                {
                    myGroup.getSession().writeDataGroup(evt, myGroup, false, true);
                }
            }

            public void publishTX(nConsumeEvent evt)
            {
                if (myChannel != null)
                {
                    // Each transactional commit on a channel uses its own single-event
                    // transaction, committed right away.
                    nTransaction tx = nTransactionFactory.create(new nTransactionAttributes(myChannel));
                    tx.publish(evt);
                    tx.commit();
                }
                else
                {
                    myGroup.getSession().writeDataGroup(evt, myGroup, true, true);
                }
            }
        }
        #endregion
    }
}
