using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using com.lanritro.foundation.collections;

namespace com.lanritro.foundation.security  {
    /// <summary>
    /// A Access Control List is a list of permissions attached to an object. The ACL
    /// specifies who is allowed to access the object and what operations are allowed
    /// on the object. There are two types of ACLs a Channel ACL and a Realm ACL. 
    /// 
    /// Channel ACL - specifies what users have access to a channel and what opertations
    /// can be performed on it.
    /// 
    /// Realm ACL - specifies what users can login to the realm and what operation
    /// they can perform. These can be modified via the nAdminAgent and are populated 
    /// from the realm.conf file. There is Realm ACL entry associated with each user
    /// that connects however this is only a client side representation for performance.
    /// 
    /// Each user is represented by a fSubject and coresponding privileges
    /// as an fAclEntry
    /// 
    /// A group is represented by an fAclGroup object and coresponding privileges as
    /// an fAclEntry. Groups are hierachical and can be stacked inside one another.
    /// 
    /// Current privileges defined are
    /// <list>
    /// <item>NULL</item>
    /// <item>WRITE</item>
    /// <item>READ</item>
    /// <item>JOIN</item>
    /// <item>DURABLE</item>
    /// <item>GROUP</item>
    /// <item>CREATE</item>
    /// <item>PRINCIPAL</item>
    /// <item>ADMIN</item>
    /// <item>DESTROYGROUP</item>
    /// <item>SETACL</item>
    /// <item>SETOWNER</item>
    /// <item>LOGIN</item>
    /// <item>EXTERNAL_DATA</item>
    /// <item>PROPERTY MATCHING</item>
    /// <item>NAMED PROPERTY</item>
    /// <item>CLIENT ADMIN</item>
    /// <item>UNIQUE_ID</item>
    /// <item>GLOBAL AGING</item>
    /// <item>QUOTES</item>
    /// <item>TRACE</item>
    /// <item>CLIENT_SESSION</item>
    /// </list>
    /// Group privileges are also defined
    /// <list>
    /// <item>GROUP_READ</item>
    /// <item>GROUP_WRITE</item>
    /// <item>GROUP_ADD</item>
    /// <item>GROUP_DEL</item>
    /// <item>GROUP_ADMIN</item>
    /// <item>GROUP_LOGIN</item>
    /// <item>GROUP_CREATE</item>
    /// <item>GROUP_CREATE_DELETE</item>
    /// </list>
    /// Example (Channel ACL):
    /// <pre>
    /// myChannel = myRealm.getChannel("MyChannel");
    /// Set groupSet = myChannel.getGroups();
    /// Iterator it = groupSet.iterator();
    ///   while(it.hasNext()){
    ///       String groupName = (String) it.next();
    /// 		fAclGroup group = myChannel.getGroup(groupName);
    ///         System.out.println("Group Name = " + groupName);
    ///         List GroupMembers = group.getMembers();
    ///         System.out.println("Has "+GroupMembers.size()+" Members\n");
    ///         for(int i=0; i&lt;GroupMembers.size();i++){
    ///             Object member = GroupMembers.get(i);
    ///             if(member instanceof fSubject){
    ///                 //It is a user
    ///                 System.out.println(((fSubject)member).getUser());            
    ///             }else{
    ///                 //It is a group
    ///                 System.out.println(((fAclGroup)member).getGroupName());
    ///             }
    ///         }
    ///     }
    /// fAclEntry everyone = myChannel.getAclEntry("everyone");
    /// System.out.println("everyone has Priv = " + everyone.getPriv());
    ///	fAclGroup everyGroup =(fAclGroup)everyone.getSubject();
    /// List everyMembers = everyGroup.getMembers();   
    /// System.out.println("List Everyone Group\n");
    /// System.out.println("Has "+everyMembers.size()+" Members\n");
    /// for(int i=0; i&lt;everyMembers.size();i++){
    /// 	Object member = everyMembers.get(i);
    /// 	if(member instanceof fSubject){
    /// 		//It is a user
    /// 		System.out.println(((fSubject)member).getUser());            
    /// 	}else{
    /// 		//It is a group
    /// 		System.out.println(((fAclGroup)member).getGroupName());
    /// 	}
    /// }  
    /// 
    /// myChannel.putAclEntry("TestUser1@somehost",fEntryPriv.PRIV_READ | fEntryPriv.PRIV_WRITE);
    /// myChannel.deleteAclEntry("TestUser1@somehost");
    /// 
    /// //Add a group to the channels acl
    /// fAclGroup myFriends = new fAclGroup("friends");
    /// fAclEntry friendsPrivs = myChannel.putAclEntry(myFriends,fPrivilege.PRIV_WRITE |
    /// fPrivilege.PRIV_READ);	
    /// friendsPrivs.setPriv(fPrivilege.PRIV_WRITE|fPrivilege.PRIV_READ|fPrivilege.PRIV_GROUP);
    /// fSubject friend1 = new fSubject("testUser2");
    /// fSubject friend2 = new fSubject("testUser3");
    /// myFriends.addSubject(friend1);
    /// myFriends.addSubject(friend2);
    /// </pre>
    /// </summary>
    /// <remarks>Realm ACL is outlined in Interface
    /// fRealm. Channel ACL is outlined in the fChannel interface.
    /// </remarks>
    /// <seealso cref="com.lanritro.foundation.security.fAclGroup"/>
    /// <seealso cref="com.lanritro.foundation.security.fAclEntry"/>
    /// <seealso cref="com.lanritro.foundation.security.fSubject"/>  
    public class fAclEntryFactory {
		
		/// <summary>
		/// Entries are grouped by subject, with each list holding at most one entry per privilege
		/// value.
		/// </summary>
		private readonly fSortedList<fSubject, List<fAclEntry>> myEntries;
		
		/// <summary>
		/// Returns the one process-wide instance created in the static field initializer.
		/// </summary>
		public static fAclEntryFactory getInstance() {
			return sMyFactory;
		}
		
		/// <summary>
		/// findEntry returns the fAclEntry object relating to subject sub 
		/// with privilege priv. If there is no corresponding fAclEntry
		/// the function returns null
		/// </summary>
		/// <param name="sub">The fSubject</param>
		/// <param name="priv">The privilege toset</param>
		/// <returns>An fAclEntry object</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public virtual fAclEntry findEntry(fSubject sub, long priv)
		{
			// The synchronized attribute locks on this instance, so every factory call is
			// serialized.
			List<fAclEntry> Entries = myEntries[sub];
			if (Entries != null){
				for (int x=0; x<Entries.Count;x++){
					// Matches on the exact privilege value, not on overlapping bits.
					if (Entries[x].getPriv() == priv)
						return Entries[x];					
				}
			}
			return null;
		}
		
		/// <summary>
		/// delEntry returns the fAclEntry object for sub with privilege priv
		/// or null if it does not exist
		/// </summary>
		/// <param name="sub">The fSubject</param>
		/// <param name="priv">The fPrivilege</param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public virtual fAclEntry delEntry(fSubject sub, long priv)
		{
			// Returns the matching entry but leaves it in the list, just like findEntry.
			List<fAclEntry> Entries = myEntries[sub];
			if (Entries != null){
				for (int x=0; x<Entries.Count;x++){
					fAclEntry eNtry = Entries[x];
					if ( eNtry.getPriv() == priv)
						return eNtry;					
				}
			}
			return null;
		}
		
		/// <summary>
		/// createEntry creates an fAclEntry for the specified fSubject
		/// and privilege
		/// </summary>
		/// <param name="sub">The fSubject</param>
		/// <param name="priv">Tjavae fPrivilege</param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public virtual fAclEntry createEntry(fSubject sub, long priv)
		{
			List<fAclEntry> Entries;
			try {
				// The list is created lazily per subject; the catch path also handles a missing
				// key reported by exception.
				if(myEntries.ContainsKey(sub)) {
					Entries = myEntries[sub];
				} else {
					Entries = new List<fAclEntry>();
					myEntries.Add(sub,Entries);
				}
			} catch (KeyNotFoundException) {
				Entries = new List<fAclEntry>();
				myEntries.Add(sub, Entries);
			}

            // If an entry with this privilege already exists it is returned instead of adding a
            // duplicate.
            foreach (fAclEntry o in Entries) {
                if(o.getPriv() == priv)
                    return o;
            }
    		
            fAclEntry entry = new fAclEntry(sub,priv);
            Entries.Add(entry);
            return entry;
		}
		
		public override string ToString()
		{
			// The count is the number of distinct subjects, not the total number of entries.
			String retVal = "Number of entries : " + myEntries.Count;
			IEnumerator<fSubject> keys = myEntries.Keys.GetEnumerator();
			while (keys.MoveNext())
			{
				fSubject sub = keys.Current;
				List<fAclEntry> Entries = myEntries[sub];
				retVal += " Subject : " + sub.ToString() + " has " + Entries.Count + "\n";
				foreach(fAclEntry entry in Entries) {
					retVal += ("\t\t"+entry.ToString()+"\n");
				}
			}
			
			return retVal;
		}

		/// <summary>
		/// Returns the number of subjects, the same figure shown by ToString.
		/// </summary>
		public virtual int size()
		{
			return myEntries.Count;
		}
		
		private fAclEntryFactory()
		{
			myEntries = new fSortedList<fSubject, List<fAclEntry>>();
		}
		
		private static readonly fAclEntryFactory sMyFactory = new fAclEntryFactory();
	}
}
