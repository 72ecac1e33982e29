namespace com.lanritro.nirvana.nbase
{
	using fException = com.lanritro.foundation.fbase.fException;

	public class nException:fException
	{
		/// <summary> Default constructor</summary>
		/// <param name="msg">     Detail message indicating reason for exception
		/// </param>
		public nException(string msg):base(msg)
		{
		}

	}
}
