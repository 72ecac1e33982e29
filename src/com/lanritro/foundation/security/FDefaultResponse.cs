/*
 * Login response carrying one boolean, authenticated or not, which is written and read as a single
 * boolean on the event streams.
 */
using com.lanritro.foundation.io;
using com.lanritro.foundation.fbase;
namespace com.lanritro.foundation.security
{
	public class fDefaultResponse : fBaseTransportObject, fLoginResponse
	{
		private bool myResponse;
	
		public fDefaultResponse(bool response)
		{
			this.myResponse = response;
		}
	
		/// <summary>
		/// Used before readExternal; authenticated() returns false until a value has been read.
		/// </summary>
		public fDefaultResponse()
		{
		}
	
		public override void readExternal(fEventInputStream ois)
		{
			this.myResponse = ois.readBoolean();
		}
	
		public override void writeExternal(fEventOutputStream oos)
		{
			oos.writeBoolean(myResponse);
		}
	
		public bool authenticated()
		{
			return this.myResponse;
		}
	}
}
