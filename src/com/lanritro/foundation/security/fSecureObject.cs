namespace com.lanritro.foundation.security
{
    /// <summary>
    /// 	An interface that describes an object secured by and ACL list.
    /// @version $Revision: 1.9 $ @since 1.0 Posted: 14:27
    /// </summary>
    public interface fSecureObject
    {
        /// <summary>
        /// 	Sets the permission for the object given the ACLE
        /// 	@param caller the subject calling the method
        /// 	@param asubject the subject being affected by the change
        /// 	@param permissino permission bits set to affect
        /// 	@return if the change was successful
        /// </summary>
        bool add(fSubject caller, fSubject asubject, long Permission);

        /// <summary>
        /// 	Removes permission for the object given the ACLE
        /// 	@param caller the subject calling the method
        /// 	@param asubject the subject being affected by the change
        /// 	@param permissino permission bits to remove permission from
        /// 	@return true if successful
        /// </summary>
        bool remove(fSubject caller, fSubject asubject, long Permission);

        /// <summary>
        /// 	Checks if the subject has access to this object with the requested
        /// 	permission levels.
        /// 	@param asubject subject requesting
        /// 	@param Permission levels to test for
        /// 	@param allowAdminOverride should we allow administrators override
        /// 	permissions
        /// 	@return
        /// </summary>
        bool check(fSubject asubject, long Permission, bool allowAdminOverride);

        /// <summary>
        /// 	Returns the name of the acl with the given permission level
        /// 	@param permission the permission bit requested
        /// 	@return String acl name
        /// </summary>
        string getACLName(long permission);

        /// <summary>
        /// 	Returns the description of the acl with the given permission level
        /// 	@param permission the permission bit requested
        /// 	@return String acl description
        /// </summary>
        string getACLDescription(long permission);

        /// <summary>
        /// 	Fetches an array of the acl names
        /// 	@return an array of strings containing the acl names
        /// </summary>
        string[] getACLNames();

        /// <summary>
        /// 	Fetches an array of acl descriptions
        /// 	@return an array of strings containing the acl names
        /// </summary>
        string[] getACLDescriptions();


        /// <summary>
        /// 	Returns the larget unsigned long value that can be passed into check to
        /// 	returns a valid answer. In effect this is the highest bit possible in the
        /// 	ACL list.
        /// 	@return long the max permission bit allowed
        /// </summary>
        long getMaxLevel();

        /// <summary>
        /// 	Returns a reference to the everyone subject if available
        /// 	@return fISubject everyone
        /// </summary>
        fSubject getEveryone();
    }
}
