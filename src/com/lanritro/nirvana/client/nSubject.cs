using System;
using com.lanritro.foundation.security;
namespace com.lanritro.nirvana.client
{
    
    /// <summary> nSubject mapper class can be used to package a nSession credentials</summary>
    public class nSubject:IEquatable<nSubject>
    {
        /// <summary>
        /// Wrapped subject; an fAclGroup is stored here as well, so it must be usable as an
        /// fSubject.
        /// </summary>
        protected fSubject myMapper;
        #region Construct
    
        /// <summary> nSubject mapper class containing a com.lanritro.foundation.fSubject.
        /// 
        /// </summary>
        /// <exception cref=""> com.lanritro.foundation.base.fIllegalArgumentException if the fSubject is null
        /// </exception>
        public nSubject(fSubject sub)
        {
            myMapper = sub;
        }

        /// <summary> nSubject mapper class containing a com.lanritro.foundation.fAclGroup.
        /// 
        /// </summary>
        /// <exception cref=""> com.lanritro.foundation.base.fIllegalArgumentException if the fAclGroup is null
        /// </exception>
        public nSubject(fAclGroup grp)
        {
            myMapper = grp;
        }

        /// <summary>
        /// Builds a subject holding just this principal and empty credential lists.
        /// </summary>
        internal nSubject(fPrincipal sub)
        {
            System.Collections.Generic.List<fPrincipal> array = new System.Collections.Generic.List<fPrincipal>();
            array.Add(sub);
            myMapper = new fSubject(array, new System.Collections.Generic.List<fCredential>(), new System.Collections.Generic.List<fCredential>());
        }

        /// <summary> nSubject mapper class containing the name of the subject
        /// 
        /// </summary>
        /// <exception cref=""> com.lanritro.foundation.base.fIllegalArgumentException if the name string is null or has 0 length
        /// </exception>
        public nSubject(String sub)
        {
            myMapper = new fSubject(sub);
        }

        /// <summary>
        /// Leaves the wrapped subject unset, so derived classes must assign it before any getter is
        /// used.
        /// </summary>
        protected nSubject()
        {
        }
        #endregion

        /// <summary> Gets the host property of the subject.</summary>
        /// <returns> host of the user
        /// </returns>
        public String getHost()
        {
            return myMapper.getHost();
        }

        /// <summary> Gets the server user who authenticated this subject.</summary>
        /// <returns> A string of the users name
        /// </returns>
        public String getUser()
        {
            return myMapper.getUser();
        }

        #region IEquals methods

        /// <summary> Comparison method between nSubjects.</summary>
        /// <param name="obj">Subject to compare.
        /// </param>
        /// <returns> a boolean indicating whether the subjects are the same
        /// </returns>
        public bool Equals(nSubject obj)
        {
            // Subjects are equal when their names match exactly, ignoring host and credentials. A
            // null argument throws rather than returning false.
            nSubject subObj = obj;
            if (getName().Equals(subObj.getName()))
                return true;
            return false;
        }

        #endregion

        #region Object methods
        /// <summary> Return nSubject ASN string</summary>
        /// <returns> string representation of the nSubject
        /// </returns>
        public override String ToString()
        {
            return myMapper.ToString();
        }

        /// <summary> Compares to an nSubject.</summary>
        /// <param name="obj">Object to compare to.
        /// </param>
        /// <returns> 0 if the subjects are the same
        /// </returns>
        public int CompareTo(System.Object obj)
        {
            // Two subjects whose names differ only in case compare as 0, although Equals treats
            // them as different.
            if (obj is nSubject)
            {
                nSubject tmp = (nSubject) obj;
                if (getName().Equals(tmp.getName(), StringComparison.CurrentCultureIgnoreCase))
                    return 0;
            }
            // Other objects are ordered by comparing this name with their ToString result.
            return getName().CompareTo(obj.ToString());
        }

        /// <summary>
        /// Gets the name of the subject
        /// </summary>
        /// <returns>Name of the subject</returns>
        public String getName()
        {
            return myMapper.Name;
        }
        #endregion

        /// <summary> Return a reference to the internal static fSubject that this wraps</summary>
        /// <returns> reference to the fSubject we wrap
        /// </returns>
        public fSubject getSubject()
        {
            return myMapper;
        }
    }
}
