using com.lanritro.foundation.io;
namespace com.lanritro.foundation.drivers.configuration
{
	/// <summary> Loop back drivers are driver that are used within the same process, so two different objects in the
	/// same heap can talk together.
	/// </summary>
	
	public class fLoopConfig:fDriverConfig
	{
		/// <summary> Default Constructor</summary>
		public fLoopConfig():base("loop", "loop", "0.0.0.0", 0)
		{
			
		}
		
		/// <summary>
		/// Loopback adds no fields of its own, so all four formats are exactly the base class
		/// layout.
		/// </summary>
		public override void  writeExternal(fEventOutputStream eos)
		{
			base.writeExternal(eos);			
		}
		
		public override void  readExternal(fEventInputStream eis)
		{
			base.readExternal(eis);
		}
		public override void  readOrigExternal(fEventInputStream eis)
		{
			base.readOrigExternal(eis);
		}
		public override void  readOldExternal(fEventInputStream eis)
		{
			base.readOldExternal(eis);
		}
	}
}
