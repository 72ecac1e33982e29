/*
 * Carries one string of redirection RNAMEs. performWrite and performRead move only that string.
 * The parameterless constructor already sets the server-redirect event id, so the instance from
 * createInstance is ready to read.
 */
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
	public class nServerRedirect : nEvent
	{
		private string myRNames;

		public nServerRedirect():base(nEventFactory.SERVER_REDIRECT)
		{
		}

		public override void performWrite(fEventOutputStream oos)
		{
			oos.writeString(myRNames);
		}

		public override void performRead(fEventInputStream ois)
		{
			myRNames = ois.readString();
		}

		public override nEvent createInstance()
		{
			return new nServerRedirect();
		}

		public string getRNAME()
		{
			return myRNames;
		}

		public void setRNAME(string redirectionRNAMEs)
		{
			myRNames = redirectionRNAMEs;
		}
	}
}
