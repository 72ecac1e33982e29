namespace com.lanritro.nirvana.nbase.events
{

	using fEventInputStream = com.lanritro.foundation.io.fEventInputStream;
	using fEventOutputStream = com.lanritro.foundation.io.fEventOutputStream;

	/// <summary>
	/// nDeleteChannel event used to delete a channel on the server
	/// </summary>
	public class nDeleteChannel : nBaseUser
	{
		public nDeleteChannel() : base()
		{
			// This is required for serialization
		}

		/// <summary>
		/// Constructor to create a new nApplicationEvent used to delete channel in the realm
		/// </summary>
		/// <param name="attrib"> the channel attributes of the channel to delete </param>
		public nDeleteChannel(nChannelAttributes attrib) : base(nEventFactory.DEL_CHANNEL, attrib)
		{
		}

		/// <summary>
		/// Override of nConsumeEvent base
		/// </summary>
		public override nEvent createInstance()
		{
			// Gives back an empty instance that performRead then fills in, which is why the
			// parameterless constructor is kept.
			return new nDeleteChannel();
		}

		public override void performRead(fEventInputStream ois)
		{
			base.performRead(ois);
		}

		public override void performWrite(fEventOutputStream oos)
		{
			base.performWrite(oos);
		}
	}

}
