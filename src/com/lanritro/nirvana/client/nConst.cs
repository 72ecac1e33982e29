using com.lanritro.nirvana.nbase.events;

namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// Protocol values under the names the client switches on.
	/// </summary>
	public static class nConst
	{
		/// <summary>
		/// The actions of an nStreamStatusUpdate.
		/// </summary>
		public enum NSTREAMSTATUSUPDATE
		{
			NSTREAMSTATUS_ADDED = nStreamStatusUpdate.sStreamAdded,
			NSTREAMSTATUS_REMOVED = nStreamStatusUpdate.sStreamDeleted,
			NSTREAMSTATUS_GROUP_CREATED = nStreamStatusUpdate.sGroupAdded,
			NSTREAMSTATUS_GROUP_DELETED = nStreamStatusUpdate.sGroupDeleted,
			NSTREAMSTATUS_GROUP_REMOVED = nStreamStatusUpdate.sGroupRemoved,
			NSTREAMSTATUS_GROUP_ADDED = nStreamStatusUpdate.sGroupInserted,
			NPROTOCOL_STREAM_MAPPING = nStreamStatusUpdate.sDataGroupMapping
		}
	}
}
