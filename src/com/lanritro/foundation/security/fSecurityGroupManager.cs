namespace com.lanritro.foundation.security
{

	public abstract class fSecurityGroupManager
	{
		/// <summary>
		/// Subclasses supply the group lookup.
		/// </summary>
		protected fSecurityGroupManager()
		{
		}

		/// <summary>
		/// Gets the group associated with the passed in group name
		/// </summary>
		public  abstract fAclGroup getGroup(string groupName);
			
	}
}
