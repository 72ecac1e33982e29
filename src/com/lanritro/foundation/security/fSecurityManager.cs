namespace com.lanritro.foundation.security
{
	using System.Collections.Generic;


	/// <summary>
	/// The aim of this class is to provide users with a "fixed" security model.
	/// Anyone can simply ask to open a new session on the EMS server, it is then up
	/// to this mechanism to determine if the calling entity has permissions to
	/// create / use / destroy various managed entities.
	/// </summary>
	public class fSecurityManager
	{

		private const string sDefaultUsername = "anonymous";

		/// <summary>
		/// Created once in the static constructor and shared by all callers.
		/// </summary>
		private static readonly fSecurityManager myInstance;

		/// <summary>
		/// Starts empty; getAdmins returns this list.
		/// </summary>
		private readonly List<fSubject> msAdmins = new List<fSubject>();

		private fSubject msEveryoneUser;

		private fSubject msDefaultSuperUser;

		private fSubject everyoneGroup;


		static fSecurityManager()
		{
			myInstance = new fSecurityManager();
		}

		public static fSecurityManager getInstance()
		{
			return myInstance;
		}

		public virtual fSubject getDefaultSuperUser()
		{
			return msDefaultSuperUser;
		}

		public virtual fSubject getEveryoneUser()
		{
			// Created lazily without a lock, so concurrent first calls can each build their own
			// instance.
			if(msEveryoneUser == null)
			{
				// A wildcard subject standing for every user.
				msEveryoneUser = new fSubject("*@*"); // Everyone user
			}
			return msEveryoneUser;
		}

		public virtual List<fSubject> getAdmins()
		{
			return msAdmins;
		}


		public virtual fSubject getEveryoneGroup()
		{
			if(everyoneGroup == null)
			{
				// Lazily builds a group named Everyone with a single wildcard member, again
				// without locking.
				System.Collections.Generic.List<fSubject> users = new System.Collections.Generic.List<fSubject>() {new fSubject("*", "*")};
				everyoneGroup = new fAclGroup("Everyone", users);
			}
			return everyoneGroup;
		}
	}

}
