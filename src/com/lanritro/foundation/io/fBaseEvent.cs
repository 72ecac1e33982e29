using System;
using com.lanritro.foundation.fbase;

namespace com.lanritro.foundation.io
{
    /// <summary>
    /// Every event can be written and read through fExternalable, can be cloned through ICloneable
    /// and getClone, and has a priority from fPrioritized, where lower numbers mean more critical.
    /// getKey returns 0 until setKey assigns a key. getDictionary holds the body, and
    /// getHeaderDictionary holds external properties. setMarked has no counterpart that clears the
    /// mark, so through this interface a marked event stays marked. isOldVersion flags events that
    /// need converting before use.
    /// </summary>
    public interface fBaseEvent : fExternalable, ICloneable, fPrioritized
    {
        /// <summary>
        /// 	This method returns the ID of the event
        /// 	@return int id
        /// </summary>
        int getId();


        /// <summary>
        /// 	Allow the event to have a key associated with it. This key is a externally
        /// 	assigned value that the router can use to key the object onto it's router
        /// 	list for simple storage and retrieval. Default key value should be 0.
        /// 	@return the key if the event has been one assigned by the client
        /// </summary>
        long getKey();

        /// <summary>
        /// 	@param newKey
        /// </summary>
        void setKey(long newKey);

        /// <summary>
        /// 	This method returns the size of the event
        /// 	@return int size
        /// </summary>
        int getSize();


        /// <summary>
        /// 	This method returns the dictionary for the event
        /// 	@return fEventDictionary dictionary
        /// </summary>
        fEventDictionary getDictionary();

        /// <summary>
        /// 	This method returns the header dictionary for the event. External
        /// 	properties should be stored within this dictionary.
        /// 	@return fEventDictionary dictionary
        /// </summary>
        fEventDictionary getHeaderDictionary();

        /// <summary>
        /// 	Returns the TimeToLive of the event. This basically is the amount of time
        /// 	the event will remain within the system. After this time the event is
        /// 	automativcally forgotten about.
        /// 	@return long the time to live of the event in the query system.
        /// </summary>
        long getTTL();

        /// <summary>
        /// 	Is the event logged persistantly. All events are possibly persistant, but
        /// 	this forces the system to log it to the event logger.
        /// 	@return boolean is the event persistant or not
        /// </summary>
        bool isPersistant();

        /// <summary>
        /// 	This method duplicates thes object and returns a copy entirely discrete
        /// 	from it's parent
        /// 	@return fBaseEvent clone of the event object
        /// </summary>
        fBaseEvent getClone();


        /// <summary>
        /// 	This method sets the fEventDictionary for this event
        /// 	@param dict the fEventDictionary
        /// </summary>
        void setDictionary(fEventDictionary dict);


        /// <summary>
        /// 	This method returns the encapsulated data buffer within the event
        /// 	@return byte[] array
        /// </summary>
        byte[] getData();


        /// <summary>
        /// 	Returns what type of event this is.
        /// 	@return String event type identifier
        /// </summary>
        string getIndentifier();


        /// <summary>
        /// 	Is the event marked for a writeback to requestor after the event has been
        /// 	processed by the system
        /// 	@return boolean Is this marked for writeback or not
        /// </summary>
        bool isMarked();


        /// <summary>
        /// 	This method marks the event for writeback to the requestor after the event
        /// 	has been routed through the system
        /// </summary>
        void setMarked();


        /// <summary>
        /// 	Sets the class into a known location where all the information it was given
        /// 	in the first place before transmission to the client is already known and
        /// 	standardised, such as Event ids, We know all this at the client because
        /// 	we've passed it along to the server in the first place. How do we know for
        /// 	sure ? Well Event IDs for example are standard in almost all event, and of
        /// 	the same standard in each case which is known at build time, so each event
        /// 	already "Knows" what it's Event ID is. we now know what os has populated
        /// 	within each event to ensure complete transparency when routing events. This
        /// 	call performs this "known" addition to the event which allows the
        /// 	client/server to function as a whole system.
        /// 	@since 3.0.1
        /// </summary>
        void processLoopback();

        /// <summary>
        /// 	The event has been created from a version 1 nirvana system and needs
        /// 	conversion to compatibility with a version 2 nirvana event
        /// 	@return boolean true if the event is from a version 1 um system
        /// </summary>
        bool isOldVersion();

        /// <summary>
        /// isSynchronous is a separate read-only flag from isMarked.
        /// </summary>
        bool isSynchronous();
    }
}
