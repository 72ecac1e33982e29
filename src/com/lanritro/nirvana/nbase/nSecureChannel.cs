using System;
using com.lanritro.foundation.io;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.security;
using com.lanritro.nirvana.client;

namespace com.lanritro.nirvana.nbase
{
	/// <summary>
	/// Channel attributes paired with their ACL, serialized as attributes then ACL.
	/// </summary>
	public class nSecureChannel :  fExternalable
	{
	
		/// <summary> Returns the channel name.
		/// 
		/// </summary>
		/// <returns> the channel name
		/// </returns>
		virtual public String Name
		{
			
			get
			{
				
				return myAttributes.getName();
				
			}			
		}
		/// <summary> Returns the channel attributes.
		/// 
		/// </summary>
		/// <returns> the channel attributes.
		/// </returns>

		virtual public nChannelAttributes getAttributes()
		{
			
			return myAttributes;
			
		}
		/// <summary> Returns the ACL list.
		/// 
		/// </summary>
		/// <returns> the acl list for the channel.
		/// </returns>

		virtual public fAclList getACL()
		{
			
			return myACL;
			
		}
		
		private nChannelAttributes myAttributes;		
		private fAclList myACL;
		
		/// <summary> Returns the client channel attributes.
		/// 
		/// </summary>
		/// <returns> the client channel attributes.
		/// </returns>
		public virtual com.lanritro.nirvana.client.nChannelAttributes getClientChannelAttributes()
		{
			// Wraps the attributes in a new client-side attributes object on each call.
			return new com.lanritro.nirvana.client.nChannelAttributes(myAttributes);
		}
		
		/// <summary> default constructor.
		/// 
		/// </summary>
		public nSecureChannel()
		{
			// The default constructor leaves myAttributes null until readExternal runs.
			myACL = new fAclList();
		}
		/// <summary> Constructor.
		/// 
		/// </summary>
		/// <param name="att">the channel attribute.
		/// </param>
		public nSecureChannel(nChannelAttributes att, fAclList acl)
		{
			myAttributes = att;
			myACL = acl;
		}
		
        #region Externalizable Members

        /// <summary>
        /// The field order must match writeExternal.
        /// </summary>
        public virtual void  readExternal(com.lanritro.foundation.io.fEventInputStream ois)
        {
            myAttributes = new nChannelAttributes();
            myAttributes.readExternal(ois);
            myACL = new fAclList();
            myACL.readExternal(ois);
		}

        public virtual void  writeExternal(com.lanritro.foundation.io.fEventOutputStream oos)
        {
            myAttributes.writeExternal(oos);
            myACL.writeExternal(oos);
        }

        #endregion
    }
}
