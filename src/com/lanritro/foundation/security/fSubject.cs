using System;
using System.Collections.Generic;
using System.Text;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;

namespace com.lanritro.foundation.security {
    /// <summary>
    /// An fSubject is a fbase.security.* representation of an object which
    /// has privileges associated with it. This could be a realm user
    /// or a channel subscription.
    /// Example:
    /// <pre>
    /// fSubject sub = new fSubject();
    /// sub.getPrincipal().add(new fPrincipal("testUser1"));
    /// </pre>
    /// </summary>
    public class fSubject : fBaseTransportObject, IComparable{

        public const int Subject = 0;
        public const int Group = 2;

        readonly List<fCredential> m_PriCredentials;
        internal string m_key;
        List<fPrincipal> m_Principals;
        List< fCredential> m_PubCredentials;
        private bool _isGroup;
        private String myHost;

        private byte[] myHostByte;
        private String myUser;
        private byte[] myUserByte;
        protected internal long mask;

        /// <summary>
        /// Constructor for this class builds from scratch
        /// </summary>
        public fSubject() {
            m_Principals = new List <fPrincipal>();
            m_PubCredentials = new List <fCredential>();
        }

        /// <summary>
        /// Constructor for this class
        /// </summary>
        /// <param name="principals">
        /// List collection of principals that make up the subject
        /// </param>
        /// <param name="pubCredentials">
        /// List collection of credentials to btie to the subject
        /// </param>
        /// <param name="privCredentials">
        /// List collection of private credentials to bind to the subject
        /// </param>
        public fSubject(List<fPrincipal> principals, List<fCredential> pubCredentials, List<fCredential> privCredentials) {
            m_Principals = principals;
            m_PubCredentials = pubCredentials;
            m_PriCredentials = privCredentials;
            // Throws if principals is empty; the first principal becomes the key.
            m_key = (m_Principals[0]).ToString();
        }

        /// <summary>
        /// Constructor for this class assigns a single principal
        /// to the class.
        /// </summary>
        public fSubject(String subject) :
            this() {
            // The key is the full string, normally of the form user@host, and getUser and getHost
            // split it.
            m_key = subject;
            fPrincipal aPrincipal = new fPrincipal(m_key);
            m_Principals.Add(aPrincipal);
        }

        /// <summary>
        /// Constructor for this class creates the "principal" to be added to the subject
        /// from username and host strings
        /// </summary>
        /// <param name="username">
        /// username string
        /// </param>
        /// <param name="host">
        /// host string
        /// </param>
        /// <returns>Adds the username and host to the principal as an extension to the Subject</returns>
        public fSubject(String username, String host) :
            this(username+'@'+host) { }

        /// <summary>
        /// Returns a collection containing all the Principals within this
        /// subject. This collection is dynamic and can change after this
        /// method has been executed.
        /// </summary>
        /// <returns>A collection of all the principals within this subject </returns>
        public List<fPrincipal> getPrincipals() {
            return m_Principals;
        }

        public virtual bool isGroup() {
            return _isGroup;
        }

        /// <summary>
        /// Get the private credentials bound to this subject
        /// </summary>
        /// <returns>
        /// Returns the private credentials of this fSubject
        /// </returns>
        public List<fCredential> getPrivateCredentials() {
            return m_PriCredentials;
        }
        public List<fCredential> getPublicCredentials() {
            return m_PubCredentials;
        }

        /// <summary>
        /// get the string identifier for this subject
        /// </summary>
        /// <returns>Returns the key for this fSubject</returns>
        public string getKey() {
            return ToString();
        }

        /// <summary>
        /// Strips out the host from the key of this Subject.
        /// </summary>
        /// <returns>The host associated with this subject</returns>
        /// <remarks>
        /// The storage of the value is lazy so the first time this method
        /// is called it calculates the value and stores it for subsequent
        /// usage.
        /// </remarks>
        public String getHost() {
            // If there is no '@', IndexOf returns -1 and the whole key is used as the host.
            lock (this) {
                if (myHost == null) {
                    string retVal = getKey();
                    int index = retVal.IndexOf("@");
                    myHost = retVal.Substring(index + 1);
                }
            }
            return myHost;
        }

        /// <summary>
        /// Provides an optimistic way to get the host from within this
        /// subject.
        /// </summary>
        /// <returns>The host string as a byte array</returns>
        /// <remarks>
        /// The storage of the value is lazy so the first time this method
        /// is called it calculates the value and stores it for subsequent
        /// usage.
        /// </remarks>
        public byte[] getHostByte() {
            // Cached on first call and not reset if the key changes later.
            if (myHostByte == null) {
                UTF8Encoding uft8 = new UTF8Encoding();
                try {
                    myHostByte = uft8.GetBytes(getHost());
                } catch (Exception) {
                    myHostByte = uft8.GetBytes(this.getHost());
                }
            }
            return myHostByte;
        }

        /// <summary>
        /// Provides an optimistic way to get the username from within this
        /// subject.
        /// </summary>
        /// <returns>The username string as a byte array</returns>
        public byte[] getUserByte() {
            if (myUserByte == null) {
                UTF8Encoding uft8 = new UTF8Encoding();
                try {
                    myUserByte = uft8.GetBytes(getUser() ?? String.Empty);
                } catch (Exception) {
                    myUserByte = uft8.GetBytes(this.getUser());
                }
            }
            return myUserByte;
        }

        /// <summary>
        /// Strips out the username from the key of this Subject.
        /// </summary>
        /// <returns>The username associated with this subject</returns>
        /// <remarks>
        /// The storage of the value is lazy so the first time this method
        /// is called it calculates the value and stores it for subsequent
        /// usage.
        /// </remarks>
        public String getUser() {
            if (myUser == null) {
                string retVal = getKey();
                int index = retVal.IndexOf("@");
                // A key with no '@', or with '@' at position 0, leaves the user null, and
                // getUserByte then returns an empty array.
                if (index > 0) {
                    myUser = (retVal.Substring(0, index));
                }
            }
            return myUser;
        }

        /// <summary>
        /// Extends the functionality of the Object <CODE>toString</CODE>
        /// method to provide the fbase String value of this object.
        /// </summary>
        /// <returns>The fbase String object held by this class</returns>
        /// <seealso cref="java.lang.Object.toString()"/>
        public override String ToString() {
            // Groups report their Name, which is m_key just like for subjects.
            if (isGroup()) {
                return Name;
            }
            if (m_key == null) {
                m_key = (m_Principals[0]).ToString();
            }
            return m_key;
        }

        /// <summary>
        /// Implements the Comparable.compareTo function provided by Java.
        /// </summary>
        /// <param name="obj">
        /// The <CODE>fSubject</CODE> for comparison purposes
        /// </param>
        /// <returns>
        /// 1,-1 or 0 if the Subjects are bigger, smaller or equal
        /// </returns>
        /// <seealso cref="java.lang.Comparable.compareTo(java.lang.Object)"/>
        public int CompareTo(Object obj) {
            if (obj is fSubject) {
                fSubject sTest = (fSubject)obj;
                // Note the reversed operands: the result is the other name compared with this one,
                // so the sort order is descending.
                return sTest.getName().CompareTo(this.getName());
            }
            return -1;
        }

        /// <summary>
        /// Equals function for comparing the fSubject
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool equals(Object other) {
            if (other is fSubject) {
                fSubject otherSub = (fSubject)other;
                //Do comparison on the principal fPrincipal, principal cannot be null for a subject
                string thisPrin = string.Join(",", m_Principals);
                string otherPrin = string.Join(",", otherSub.m_Principals);
                // Equality is by the principals joined with commas, in order.
                return (String.Compare(thisPrin, otherPrin) == 0);
            }
            return base.Equals(other);
        }

        /// <summary>
        /// readExternal - used to made an fSubject object from a C# object.  Converts a transport version
        /// to C# version
        /// </summary>
        /// <param name="ois">fEventInputstream</param>
        public virtual void readExternal(fEventInputStream ois) {
            int type = ois.readInt();
            // Type 1 is a short form that has no mask and exactly one principal.
            if (type == 1) {
                readExternalfSubject(ois, type);
                return;
            } 

            mask = ois.readLong();
            // Groups read no principals here; the group body is read elsewhere.
            _isGroup = (type == Group);
            if (!isGroup()) {
                readExternalfSubject(ois, ois.readInt());
            }
        }

        public virtual void readExternalfSubject(fEventInputStream ois, int iprLength) {
            // A count of zero or less is rejected so that m_Principals[0] below always exists.
            if (iprLength <= 0) {
                throw new System.IO.IOException("Invalid principal count: " + iprLength);
            }
            //Read in the principals for the subject
            m_Principals = new List<fPrincipal>();
            for (int i = 0; i < iprLength; i++) {
                fPrincipal aPrincipal = new fPrincipal();
                aPrincipal.readExternal(ois);
                m_Principals.Add(aPrincipal);
            }

            // Only read publicCredentials if we have some
            if (ois.readBoolean()) {
                int numPubCred = ois.readInt();
                m_PubCredentials = new List<fCredential>();
                for (int i = 0; i < numPubCred; i++) {
                    fCredential aCredential = new fCredential();
                    aCredential.readExternal(ois);
                    m_PubCredentials.Add(aCredential);
                }
            }
            m_key = m_Principals[0].ToString();
        }

        public virtual void writeExternal(fEventOutputStream oos) {
            writeExternalfSubject(oos);
        }

        public virtual void writeExternalfSubject(fEventOutputStream oos) {
            // Always written as the Subject tag 0 with a mask, never as the short type 1 form.
            oos.writeInt(Subject);
            oos.writeLong(mask);

            // Count is followed by the principals and then the credential flag, in the order
            // readExternalfSubject expects.
            oos.writeInt(m_Principals.Count);
            if (m_Principals.Count != 0) {
                for (int i = 0; i < m_Principals.Count; i++) {
                    fPrincipal aPrincipal = m_Principals[i];
                    aPrincipal.writeExternal(oos);
                }
            }

            if (m_PubCredentials != null) {
                oos.writeBoolean(true);
                int iNumPubCred = (m_PubCredentials).Count;
                oos.writeInt(iNumPubCred);
                if (iNumPubCred != 0) {
                    for (int i = 0; i < m_PubCredentials.Count; i++) {
                        fCredential aCredential = m_PubCredentials[i];
                        aCredential.writeExternal(oos);
                    }
                }
            } else {
                oos.writeBoolean(false);
            }
        }

        public int getSize() {
            // Counts what writeExternalfSubject writes: tag, mask, principal count, principals,
            // the credential flag and any credentials with their count.
            int size = sIntSize + sLongSize + sIntSize; // tag, mask and principal count
            foreach (fPrincipal aPrincipal in m_Principals) {
                size += aPrincipal.getSize();
            }
            if (m_PubCredentials != null) {
                size++;
                size += sIntSize;
                foreach (fCredential aCredential in m_PubCredentials) {
                    size += aCredential.getSize();
                }
            } else {
                size++;
            }
            return size;
        }

        #region Properties
        public virtual string Name
        {
            get { return m_key; }
        } 
        #endregion

        /// <summary>
        /// parseFromExternal - used to made an fSubject object from an C# object.  Converts a transport version
        /// to Java version
        /// </summary>
        /// <param name="ois">fEventInputstream</param>
        /// <returns>Returns a converted fSubject object</returns>
        public static fSubject parseFromExternal(fEventInputStream ois) {
            fSubject sub;
            int type = ois.readInt();
            // Tag 2 builds an fAclGroup, tag 1 a mask-less subject, and any other tag a subject
            // with a mask.
            if (type == Group) {
                /*
                * ACL group data
                */
                sub = new fAclGroup();
                sub.mask = ois.readLong();
                ((fAclGroup)sub).readExternalfAclGroup(ois);
            } else {
                /*
                * Subject data
                */
                sub = new fSubject();
                if (type == 1) {
                    sub.readExternalfSubject(ois, type);
                } else {
                    sub.mask = ois.readLong();
                    sub.readExternalfSubject(ois, ois.readInt());
                }
            }
            return sub;
        }

        /// <summary>
        /// Get the String identifier for the subject
        /// </summary>
        /// <returns>Returns the key loaded by this fSubject</returns>
        public string getName() {
            return m_key;
        }
    }
}
