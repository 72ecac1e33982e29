/*
 * Guards an object with an access control list of subjects, each holding a bit mask of
 * permissions. Constructors seed the list with the everyone group at no permissions and, if asked,
 * each administrator at ACL_ADMIN, then register this object as the list's observer. Changes
 * through add and remove first require the caller to pass check for ACL_ADD or ACL_REMOVE. check
 * asks the list for the subject's bits and, unless ignoreEveryonePermission is set, falls back to
 * the everyone group. Serialization writes an optional default caller followed by the list, and
 * reading rebuilds group references through the security group manager.
 */
using System;
using System.Collections.Generic;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;
using com.lanritro.nirvana.client;

namespace com.lanritro.foundation.security
{
	
	public class fDefaultSecureObject:fSecureObject, IObserver
	{
        /// <summary>
        /// -1 has every bit set, and remove treats it as a request to drop the whole entry;
        /// ACL_DEFAULT_ENTRY grants nothing.
        /// </summary>
        public const long ACL_ALL_PERMISSIONS = -1L;
        public const long ACL_DEFAULT_ENTRY = 0L;
        /// <summary>
        /// Permission values are single bits: 1, 2, 4 and 8.
        /// </summary>
        public const int ACL_ADD = 1;
        public const int ACL_REMOVE = 2;
        public const int ACL_LIST = 4;
        public const int ACL_ADMIN = 8;
      /*
      Edit the 2 statements blow to add new ACL functions.
      Pleace keep both more or less the same size, or there will be WRONG names 
      for bit values
      */
		public static long MAX_LEVEL = 8;
		/// <summary>
		/// Index i names bit value 1 &lt;&lt; i, which getACLName relies on; fDriverConfig hides
		/// both arrays with longer ones kept in step.
		/// </summary>
		protected internal static System.String[] ACL_NAMES = new System.String[]{"Add Permission", "Remove Permission", "List Permissions", "Full Privileges"};
		protected internal static System.String[] ACL_DESCRIPTIONS = new System.String[]{"Add permissions to subjects", "Remove permissions from subjects", "List a subject permissions", "Set all privileges"};
		/// <summary>
		/// Used by updateGroupReferences to resolve groups by name; while it is null the list is
		/// left as read.
		/// </summary>
		protected internal fSecurityGroupManager securityManager;
        public virtual void setSecurityManager(fSecurityGroupManager securityManager)
        {
            this.securityManager = securityManager;
        }

        public static fSubject getEveryoneUser()
        {
			return fSecurityManager.getInstance().getEveryoneUser();
        }

        public static fSubject getEveryoneGroup()
        {
            return fSecurityManager.getInstance().getEveryoneGroup();
        }

        public static List<fSubject> getAdmins()
        {
			return fSecurityManager.getInstance().getAdmins();
        }
        /// <summary>
        /// Caller on whose behalf the two-argument add and remove act; while it is null they return
        /// false.
        /// </summary>
        private fSubject myDefaultCaller;
		private fAclList myACL;
        private fAclEntry myEntry;
		/// <summary>
		/// When true, check does not fall back to the everyone group's permissions.
		/// </summary>
		protected internal bool ignoreEveryonePermission = false;
		public fDefaultSecureObject():this(false, true)
		{
            
        }
		public fDefaultSecureObject(bool addsuperuser):this(addsuperuser, true)
		{
        }

        public fDefaultSecureObject(bool addsuperuser, bool addEveryone):
            this(addsuperuser, addEveryone, null)
        {
        }
        /// <summary>
        /// Errors while seeding are logged and swallowed, so the list may be partly filled and not
        /// yet observed; init still runs last.
        /// </summary>
        public fDefaultSecureObject(bool addsuperuser, bool addEveryone, fSecurityGroupManager secManager)
        {
            this.securityManager = secManager;
            myACL = new fAclList();
            try
            {
                if (addEveryone && myACL.get(getEveryoneGroup()) == null)
                {
                    myACL.add(getEveryoneGroup(), fDefaultSecureObject.ACL_DEFAULT_ENTRY);
                }
                if (addsuperuser)
                {
                    List<fSubject> admins = getAdmins();

                    if (admins != null)
                    {
                        for (System.Collections.IEnumerator it = admins.GetEnumerator(); it.MoveNext(); )
                        {
                            fSubject suser = (fSubject)it.Current;


                            // An administrator's existing entry is replaced rather than merged,
                            // leaving exactly ACL_ADMIN.
                            if (myACL.find(suser) != null)
                                myACL.remove(suser);
                            myACL.add(suser, fDefaultSecureObject.ACL_ADMIN);
                        }
                    }
                }
                myACL.addObserver(this);
            }
            catch(global::System.Exception sme)
            {
                fLogger.log.report(fLogger.sFailure, sme);
            }
            
            init();
        }
		
		/// <summary>
		/// The default caller is assigned after this() has already run init.
		/// </summary>
		public fDefaultSecureObject(fSubject defaultcaller):this()
		{
            myDefaultCaller = defaultcaller;
        }

		/// <summary>
		/// Locks both lists, myACL first, and copies the entries in iteration order into the
		/// existing list object, which keeps its observer registration.
		/// </summary>
		public virtual void setACL(fAclList acls)
		{
			lock (myACL)
			{
				lock (acls)
				{
					myACL.clear();
					System.Collections.Generic.IEnumerator<fAclEntry> it = acls.getIterator();
					while (it.MoveNext())
					{
						myACL.add(it.Current);
					}
				}
			}
		}
		
		/// <summary>
		/// Rebuilds the list into a new object and puts it in place of myACL. Group entries are
		/// looked up again by name and dropped when the group no longer exists. Other entries are
		/// carried over only when the current list holds an everyone-group entry, and an entry for
		/// the everyone user becomes one for the everyone group. Without a security manager the
		/// list is returned unchanged.
		/// </summary>
		public virtual fAclList updateGroupReferences()
		{
			if (securityManager != null)
			{
				fAclList adjustedList = new fAclList();

				System.Collections.Generic.IEnumerator<fAclEntry> it = myACL.getIterator();

				while (it.MoveNext())
				{
					fAclEntry entry = it.Current;
                    if (entry.getSubject().isGroup())
                    {
                        /*
						 * Check for access control groups this catches you if e.g. give goodguys access control group
						 * all permissions to the servers and someone changes that group deleting it later.
						 */
						fAclGroup group = securityManager.getGroup(entry.getSubject().Name);

						if (group != null)
						{
							/*
							 * Update it
							 */
							entry = new fAclEntry(group, entry.getPriv());
							adjustedList.add(entry);
						}
					}
					/*
					 * if he gave access to everone then we replace the fAclGroup but need to check
					 */
					else
					{
						if (myACL.lookup(getEveryoneGroup()) != null)
						{
							if (entry.getSubject().Equals(getEveryoneUser()))
							{
								entry = new fAclEntry(getEveryoneGroup(), entry.getPriv());
							}
							adjustedList.add(entry);
						}
					}
				}
				
				myACL = adjustedList;
				myACL.addObserver(this);
			}
			return myACL;
		}
		
		public virtual void  destroy()
		{
			myACL.clear();
		}
		
		public virtual System.Collections.Generic.IEnumerator<fAclEntry> getIterator()
		{
			return myACL.getIterator();
		}
		
		public virtual void  init()
		{
		}
		
		public virtual fAclList getACL()
		{
			return myACL;
		}
		
		public virtual void  clear()
		{
			myACL.clear();
		}
		
		public virtual void  add(fAclEntry entry)
		{
			myACL.add(entry);
		}
		
		/// <summary>
		/// Acts as the default caller and returns false when none is set.
		/// </summary>
		public virtual bool add(fSubject asubject, long Permission)
		{
            return myDefaultCaller != null && add(myDefaultCaller, asubject, Permission);
        }
		
		/// <summary>
		/// The caller needs ACL_ADD. If the subject already holds every requested bit, nothing
		/// changes; otherwise its entry is replaced by one with just the requested bits, so holding
		/// 1 and adding 4 leaves 4, not 5. An add that throws is logged, and true is still
		/// returned.
		/// </summary>
		public virtual bool add(fSubject caller, fSubject asubject, long Permission)
		{
            
            if (check(caller, ACL_ADD, true))
            {
                fAclEntry entry = myACL.find(asubject);
                if (entry != null)
                {
                    long p = entry.getPriv();

                    /*
                    * If there permission is the same, return true
                    */
                    if ((p & Permission) == Permission) 
                    {
                        return true;
                    }
                    else
                    {
                        /*
                        * Actually modify and update the access
                        */
                        lock (myACL) 
                        {
							myACL.remove(entry);
							try 
                            {
								myACL.add(asubject, Permission);
							}
                            catch (global::System.Exception e) 
                            {
								fLogger.log.report(fLogger.sFailure, e);
							}
                        }
						return true;
                    }
                }

                try
                {
                    lock (myACL)
                    {
                        myACL.add(asubject, Permission);

                    }
                }
                catch (global::System.Exception e)
                {
					fLogger.log.report(fLogger.sFailure, e);
                }
                return true;                
            }

			return false;
		}
		
		public virtual bool contains(fSubject sub)
		{
            lock (myACL)
            {
                return myACL.find(sub) != null;
            }
		}
		
		public virtual fAclEntry get(fSubject sub)
		{
            lock (myACL)
            {
                return myACL.find(sub);
            }
		}
		
		public virtual void  remove(System.String name)
		{
			myACL.remove(name);
		}
		
		/// <summary>
		/// Removal goes by name, using subject.ToString().
		/// </summary>
		public virtual void  remove(fSubject subject)
		{
			myACL.remove(subject.ToString());
		}
		
		public virtual bool remove(fAclEntry entry)
		{
            return myACL.remove(entry) != null;
		}
		
		public virtual bool remove(fSubject asubject, long Permission)
		{
			return myDefaultCaller != null && remove(myDefaultCaller, asubject, Permission);
        }
		
		/// <summary>
		/// The caller needs ACL_REMOVE, and false also results when the subject has no entry.
		/// ACL_ALL_PERMISSIONS drops the entry; otherwise bits are cleared only if all of them are
		/// held, so removing 4 from 13 gives 9, while removing 2 from 13 changes nothing and still
		/// returns true.
		/// </summary>
		public virtual bool remove(fSubject caller, fSubject asubject, long Permission)
		{
            if (check(caller, ACL_REMOVE, true))
            {
                lock (myACL)
                {
                    fAclEntry entry = myACL.find(asubject);
                    if (entry != null)
                    {
                        /*
                        * Check to see if remove all flag is set
                        */
                        if (Permission == ACL_ALL_PERMISSIONS)
                        {
                            myACL.remove(asubject);
                            return true;
                        }

                        /*
                        * Get the current permission value
                        */
                        long p = entry.getPriv();
                        /*
                        * If the entry does not hold all the bits being removed
                        * ignore it, else we mask off the bits we dont want.
                        */
                        if ((p & Permission) != Permission)
                        {
                            return true;
                        }
                        else
                        {
                            entry.setPriv(((p & ~Permission)));
                            return true;
                        }
                    }
                }

            }
			return false;
		}
		
		/// <summary>
		/// Forwards with warn set to true.
		/// </summary>
		public virtual bool check(fSubject asubject, long Permission, bool permitAdmins)
		{
			return check(asubject, Permission, true, permitAdmins);
		}
		
		/// <summary>
		/// When warn is set, the check fails and success-level logging is enabled, a log line names
		/// the subject and permission and is followed by a dump of the whole list.
		/// </summary>
		public virtual bool check(fSubject asubject, long Permission, bool warn, bool permitAdmins)
		{            
            bool flag = doCheck(asubject, Permission);

			/*
			* If check off we need to check the everyone group
			*/
			if (!flag && !ignoreEveryonePermission)
			{
				flag = doCheck(getEveryone(), Permission);
			}
			if (warn && !flag && fLogger.canLog(fLogger.sSuccess))
			{
				fLogger.log.report(fLogger.sSuccess,"Subject : " + asubject.ToString() + " failed " + getACLName(Permission) + " Perm : " + Permission);
				String aclList = "Beginning dump for ACL \n\n"+ myACL.ToString();
				fLogger.log.report(fLogger.sSuccess, aclList);
			}
			return flag;
		}
		
		/// <summary>
		/// Counts trailing zero bits to find the lowest set bit and uses its position as the array
		/// index. For 8 the index is 3, giving Full Privileges; for 6 it is 1, giving Remove
		/// Permission. For 0 the loop runs to 64, and any index past the array gives the Unknown
		/// text, as 16 does here while fDriverConfig names it.
		/// </summary>
		public virtual System.String getACLName(long permission)
		{
			int bit = 0;
			
			for (long p = permission; ((p & 0x0001) == 0) && bit < (8 * 8); bit++, p >>= 1)
			{
				// Skip
			}
			
			if (bit < getACLNames().Length)
			{
				return getACLNames()[bit];
			}
			
			return "Unknown Permission : Value = " + permission;
		}
		
		/// <summary>
		/// Finds the index the same way as getACLName.
		/// </summary>
		public virtual System.String getACLDescription(long permission)
		{
			int bit = 0;
			
			for (long p = permission; ((p & 0x0001) == 0) && bit < (8 * 8); bit++, p >>= 1)
			{
				// Skip
			}
			
			if (bit < getACLDescriptions().Length)
			{
				return getACLDescriptions()[bit];
			}
			
			return "Unknown Permission Description : Value = " + permission;
		}
		
		public virtual System.String[] getACLNames()
		{
			return ACL_NAMES;
		}
		
		public virtual System.String[] getACLDescriptions()
		{
			return ACL_DESCRIPTIONS;
		}
		
		public virtual long getMaxLevel()
		{
			return MAX_LEVEL;
		}
		
		public virtual fSubject getEveryone()
		{
            return getEveryoneGroup();
        }

        /// <summary>
        /// The ACL_ADMIN bit grants everything; otherwise every requested bit must be held, so a
        /// request for 5 passes with 7 but fails with 1.
        /// </summary>
        private bool performSecurityCheck(fAclEntry result, long Permission)
        {
            long p = result.getPriv();
            // Check for Administrator permissions - this overrides ALL other permissions
            if ((p & fDefaultSecureObject.ACL_ADMIN) == fDefaultSecureObject.ACL_ADMIN)
            {
                return true;
            }

            if ((p & Permission) == Permission)
                return true;

            /*
            * Nope permission identifed in the bit mask failed !
            */
            return false;
        }
		/// <summary>
		/// Delegates the bit test to the list's checkPerms.
		/// </summary>
		private bool doCheck(fSubject asubject, long permission)
		{
            return myACL.checkPerms(asubject, permission);
		}

        private bool doCheckOld(fSubject asubject, long Permission)
        {
            fAclEntry result = myACL.lookup(asubject);
            if(result != null && performSecurityCheck(result, Permission))
			    return true;
            return false;
        }

        /// <summary>
        /// A user matches on equal user and host ignoring case, on host * with the same user
        /// compared case-sensitively, or on user * with an equal host ignoring case.
        /// </summary>
        private bool doCheckOld(List<fSubject> users, fSubject asubject)
        {
            String user = asubject.getUser();
            String host = asubject.getHost();
            
            for (int i = 0; i < users.Count; i++)
            {
                fSubject fu = users[i];
                String user2 = fu.getUser();
                String host2 = fu.getHost();
                if (user.ToLower().Equals(user2.ToLower()) && host.ToLower().Equals(host2.ToLower()))
                {
                    return true;
                }
                if (host2.CompareTo("*") == 0)
                {
                    if (user2.CompareTo(user) == 0)
                    {
                        return true;
                    }
                }
                else
                {
                    if (user2.CompareTo("*") == 0)
                    {
                        if (host2.ToLower().Equals(host.ToLower()))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

		/// <summary>
		/// Reads the layout writeExternal writes, then passes the list through
		/// updateGroupReferences; without a security manager the newly read list gets no observer
		/// here. Any failure is rethrown as a plain Exception carrying the original's text.
		/// </summary>
		public virtual void  readExternal(fEventInputStream ois)
		{
			try
			{
				if (ois.readBoolean())
				{
					myDefaultCaller = new fSubject();
					myDefaultCaller.readExternal(ois);
				}
				else
				{
					myDefaultCaller = null;
				}
				myACL = new fAclList();
				myACL.readExternal(ois);
				myACL = updateGroupReferences();
			}
			catch (System.Exception e)
			{
				throw new System.Exception(e.ToString());
			}
		}
		
		/// <summary>
		/// A boolean marks whether the default caller follows, and the list comes after it.
		/// </summary>
		public virtual void  writeExternal(fEventOutputStream oos)
		{
			if (myDefaultCaller != null)
			{
				oos.writeBoolean(true);
				myDefaultCaller.writeExternal(oos);
			}
			else
			{
				oos.writeBoolean(false);
			}
			myACL.writeExternal(oos);
		}
		
		public virtual void  update(Observable observable, System.Object o)
		{
			// DO nothing, its here to force observation
		}
	}
}
