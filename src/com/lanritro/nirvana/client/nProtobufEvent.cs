using System;
namespace com.lanritro.nirvana.client
{
	/// <summary>
	///* An event class that expects the payload to have been serialized usinf the Google Protobuf message library
    ///*<p>
    ///* When publishers and consumers use the API they must agree that the data in is serialized using the filename of *.proto files
    ///* this relevant filename must be available to the subscriber at all times
	///*
	/// </summary>
	public class nProtobufEvent : nConsumeEvent
	{
		private static readonly System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();

		/// <summary>
		/// Builds a new nProtobufEvent that expects the Protobuf serialized object to be *.proto filename
		/// </summary>
		/// <param name="data">the protobuf serialized data</param>
		/// <param name="descriptionName">the protobuf messages filename *.proto</param>
		internal nProtobufEvent(byte[] data, byte[] descriptionName) : this(null, data, descriptionName){}

		/// <summary>
		/// Builds a new nProtobufEvent that expects the protobuf serialized object to be *.proto filename
		/// This constructor can be used to publish messages that are filtered on the UM side using protobuf descriptors.
		/// </summary>
		/// <param name="tag">tag used for filtering of messages</param>
		/// <param name="data">the protobuf serialized data</param>
		/// <param name="descriptorName">the protobuf serialized descriptors filename {proto_name}_{descriptor}.desc</param>
		internal nProtobufEvent(byte[] tag, byte[] data, byte[] descriptorName) : base(tag, data)
		{
			// Setting these attributes creates the event header.
			getAttributes().setMessageType(6);
			getAttributes().setType(descriptorName);
		}

		/// <summary>
		/// Builds a new nProtobufEvent that expects the protobuf serialized object to be *.proto filename
		/// </summary>
		/// <param name="data">the protobuf serialized data</param>
		/// <param name="descriptionName">the protobuf messages filename *.proto</param>
		public nProtobufEvent(byte[] data, string descriptionName) : this(null, data, encoding.GetBytes(descriptionName)){}

		/// <summary>
		/// Builds a new nProtobufEvent that expects the protobuf serialized object to be *.proto filename
		/// This constructor can be used to publish messages that are filtered on the UM side using protobuf descriptors.
		/// </summary>
		/// <param name="tag">tag used for filtering of messages</param>
		/// <param name="data">the protobuf serialized data</param>
		/// <param name="descriptionName">the protobuf serialized descriptors filename {proto_name}_{descriptor}.desc</param>
		public nProtobufEvent(string tag, byte[] data, string descriptionName) : this(encoding.GetBytes(tag), data, encoding.GetBytes(descriptionName)){}

		/// <summary>
		/// Returns the configured type name value for a Protobuf event that describes the object
		/// </summary>
		/// <returns>the filename of the *proto/descriptor file</returns>
		public string getTypeName()
		{
			// Decodes the stored type bytes as UTF-8.
			return encoding.GetString(getAttributes().getType(), 0, getAttributes().getType().Length);
		}

		/// <summary>
		/// Setting properties for protobuf events is not supported
		/// </summary>
		/// <param name="newProperties">IGNORED</param>
		[Obsolete("The method is deprecated. It is not possible to set explicitly properties to a Protobuf Event.")]
		public new void setProperties(nEventProperties newProperties)
		{
			//do nothing, no support for setting properties explicitly to a Protobuf event.
		}
	}
}
