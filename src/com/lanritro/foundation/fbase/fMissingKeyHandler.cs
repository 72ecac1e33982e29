using System.Collections.Generic;
using com.lanritro.foundation.io;

namespace com.lanritro.foundation.fbase
{
    /// <summary>
    /// Resolves objects from keys given either as strings or as raw bytes. getObjectKeys lists the
    /// keys this handler answers to, so a caller can pick the right handler before it asks.
    /// </summary>
    public interface fMissingKeyHandler
    {
        /// <summary>
        /// 	This method sould return the object found in a string representation of an
        /// 	Identfier
        /// 	@param key the key of the object
        /// 	@return Object the identified object or null if its not a class you know
        /// </summary>
        object getObjectFromString(string key);

        /// <summary>
        /// 	This method sould return the object found in a byte[] representation of an
        /// 	Identfier
        /// 	@param key the key of the object
        /// 	@return Object the identified object or null if its not a class you know
        /// </summary>
        object getObjectFromBytes(byte[] key);

        /// <summary>
        /// 	A list of all possible id's that this handler will respond to.
        /// 
        /// 	This method _must_ be implemented in a real class that extends from this
        /// 	one. It has been provided as a default method to keep compatibility with
        /// 	other and older versions of the engine
        /// 	@return ArrayList AK containing the objects to identify on
        /// 	@see fAuditableClass
        /// </summary>
        List<string> getObjectKeys();
    }
}
