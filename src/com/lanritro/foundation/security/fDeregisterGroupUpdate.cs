/*
 * Carries the fAclGroup given to its constructor, and getfAclGroup returns that same reference.
 * The class has no other state or behaviour.
 */
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;

namespace com.lanritro.foundation.security
{
    /// <summary>
    /// (Internal) used to de-register a group
    /// </summary>
    public  class fDeregisterGroupUpdate
    {
        private fAclGroup fAclGroup;

        public fDeregisterGroupUpdate(fAclGroup fAclGroup)
        {
            this.fAclGroup = fAclGroup;
        }

        public virtual fAclGroup getfAclGroup()
        {
            return this.fAclGroup;
        }

    }
}
