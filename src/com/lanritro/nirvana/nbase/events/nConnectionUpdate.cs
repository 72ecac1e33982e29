/*
 * Describes a change to a connection on a channel. It is either an add carrying protocol,
 * connection ID, subject, selector and name, or a removal whose state is del or close. The
 * constructors fix the state, and the event reports itself as asynchronous with a fixed priority
 * of 4. performWrite and performRead handle the same field sequence, with a presence flag guarding
 * the optional subject and a count guarding the attribute array.
 */
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;
using com.lanritro.foundation.security;

namespace com.lanritro.nirvana.nbase.events
{
	public class nConnectionUpdate : nCachedChannelAttributes, fPrioritized
	{
		/// <summary>
		/// State codes returned by getState: add comes from the subscribe-style constructors, and
		/// close and del come from the removal constructors.
		/// </summary>
		public const int add = 0;
		public const int close = 2;
		public const int del = 1;
		private string myId;
		private string myName;
		private string myProtocol;
		private string mySelector;
		private int myState;
		private com.lanritro.foundation.security.fSubject mySubject;
		protected string[] myAttributes;
		protected bool isMulticastEnabled;
		protected bool requirePriorityConnection;

		public nConnectionUpdate()
		{
		}

		/// <summary>
		/// Delegates with an empty string as the name.
		/// </summary>
		public nConnectionUpdate(nChannelAttributes attrib, string protocol, string Id, fSubject subject, string selector)
			: this(attrib, protocol, Id, subject, selector, "")
		{
		}

		public nConnectionUpdate(nChannelAttributes attrib, string protocol, string Id, fSubject subject, string selector, string name)
            : base(nEventFactory.CHANNEL_CONNECTION_UPDATE, attrib.getUniqueId())
		{
			myState = add;
			mySubject = subject;
			myId = Id;
			mySelector = selector;
			myProtocol = protocol;
			myName = name;
		}

        public nConnectionUpdate(nChannelAttributes attrib, string Id, bool clientClosed) 
            : this(attrib, Id, "", clientClosed)
        {
        }

        /// <summary>
        /// clientClosed true gives state close (2) and false gives del (1). Subject, selector and
        /// protocol are set to null, so performWrite sends a false subject flag for this form.
        /// </summary>
        public nConnectionUpdate(nChannelAttributes attrib, string Id, string name, bool clientClosed)
            : base(nEventFactory.CHANNEL_CONNECTION_UPDATE, attrib.getUniqueId())
        {
            if (clientClosed)
            {
                myState = close;
            }
            else
            {
                myState = del;
            }
            myId = Id;
            mySubject = null;
            mySelector = null;
            myProtocol = null;
            myName = name;
        }

		public override nEvent createInstance()
		{
			return new com.lanritro.nirvana.nbase.events.nConnectionUpdate();
		}

		public string getConnectionId()
		{
			return myId;
		}

		public fSubject getSubject()
		{
			return mySubject;
		}

		public override bool isSynchronous()
		{
			return false;
		}

		public string getSelector()
		{
			return mySelector;
		}

		public int getState()
		{
			return myState;
		}

		public string getProtocol()
		{
			return myProtocol;
		}

		public string getName()
		{
			return myName;
		}

		public override void performRead(fEventInputStream ois)
		{
			base.performRead(ois);
			myState = ois.readInt();
			myId = ois.readString();
			mySelector = ois.readString();
			myName = ois.readString();
			bool b = ois.readBoolean();
			// The subject is read only when the flag is true; otherwise mySubject keeps its prior
			// value, which is null on a fresh instance.
			if (b)
			{
				mySubject = new fSubject();
				mySubject.readExternal(ois);
			}
			myProtocol = ois.readString();
			int size = ois.readInt();
			// A count of zero leaves myAttributes unassigned; performWrite sends count 0 for both
			// a null and an empty array.
			if (size != 0)
			{
				myAttributes = new string[size];
				for (int i = 0; i < myAttributes.Length; i++)
				{
					myAttributes[i] = ois.readString();
				}
			}
			isMulticastEnabled = ois.readBoolean();
			requirePriorityConnection = ois.readBoolean();
		}

		public override void performWrite(fEventOutputStream oos)
		{
			base.performWrite(oos);
			oos.writeInt(myState);
			oos.writeString(myId);
			oos.writeString(mySelector);
			oos.writeString(myName);
			if (mySubject != null)
			{
				oos.writeBoolean(true);
				mySubject.writeExternal(oos);
			}
			else
			{
				oos.writeBoolean(false);
			}
			oos.writeString(myProtocol);
			if (myAttributes == null)
			{
				oos.writeInt(0);
			}
			else
			{
				oos.writeInt(myAttributes.Length);
				for (int i = 0; i < myAttributes.Length; i++)
				{
					oos.writeString(myAttributes[i]);
				}
			}
			oos.writeBoolean(isMulticastEnabled);
			oos.writeBoolean(requirePriorityConnection);
		}

		/// <summary>
		/// Fixed priority for every instance, whatever its state.
		/// </summary>
		public int getPriority()
		{
			return 4;
		}
	}
}
