using System;
using com.lanritro.foundation;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase
{
	/// <summary> This class forms the basis of all data stream objects 
	/// </summary>
	[System.Serializable]
	public class nDataStream:fExternalable
	{
		virtual public string Name
		{
			get
			{
				return myName;
			}
			
		}

        protected internal string myName;
		protected internal string mySubject;
		protected string myRealmName;
		
		private int myUsage;
		private long myLastMsg;
		private long myDisconnectTime;
		private System.Object myUserObject;
		
		private bool snoop;
		private bool _isAdmin;
		
		/// <summary> Constructor for external use only!</summary>
		public nDataStream():base()
		{
		} // end nDataStream
		
		public nDataStream(System.String name, System.String subject):base()
		{
			myName = name;
			mySubject = subject;
			// -1 means no message seen yet; the parameterless constructor leaves 0 instead.
			myLastMsg = - 1;
			myUsage = 0;
		} // end nDataStream
		
		public void  setAdmin(bool admin)
		{
			_isAdmin = admin;
		}
		
		public bool isAdmin()
		{
			return _isAdmin;
		}
		
		public virtual void  close()
		{
			myUserObject = null;
		} // end close
		
		public System.String getRealmName()
		{
			return myRealmName;
		} // end getRealmName
		
		public void  setRealmName(System.String name)
		{
			myRealmName = name;
		} // end setRealmName
		
		public virtual void  incrementUsage()
		{
			myUsage++;
		} // end incrementUsage
		
		public virtual void  decrementUsage()
		{
			// Close runs only when the count reaches exactly zero; a further decrement goes
			// negative without closing again.
			myUsage--;
			if (myUsage == 0)
			{
				close();
			}
		} // end decrementUsage
		
		public virtual System.String getSubject()
		{
			return mySubject;
		} // end getSubject
		
		public virtual long getLastMsg()
		{
			return myLastMsg;
		} // end getLastMsg
		
		public virtual void  setLastMsg(long lastMsg)
		{
			myLastMsg = lastMsg;
		} // end setLastMsg
		
		public virtual System.Object getUserObject()
		{
			return myUserObject;
		} // end getUserObject
		
		public virtual void  setUserObject(System.Object userObject)
		{
			myUserObject = userObject;
		} // end setUserObject
		
		public virtual long geDisconnectTime()
		{
			return myDisconnectTime;
		} // end geDisconnectTime
		
		public virtual void  setDisconnectTime(long disconnectTime)
		{
			myDisconnectTime = disconnectTime;
		} // end setDisconnectTime
		
		/// <summary> The nDataGroup class is mutable so needs to be compatible with the 
		/// nDataStream class
		/// </summary>
		/// <param name="eos">the stream to write to</param>
		public virtual void  writeExternal(fEventOutputStream eos)
		{
			eos.writeString(myName);
			eos.writeString(mySubject);
			// Bit 1 means a realm name follows, bit 2 is snoop, bit 4 is admin; realm, snoop and
			// admin give 1 + 2 + 4 = 7. readExternal must decode the same bits in the same order.
			byte flags = 0;
			
			if (myRealmName != null)
			{
				flags = 1;
			}
			
			if (snoop)
			{
				flags += 2;
			}
			
			if (_isAdmin)
			{
				flags += 4;
			}
			
			eos.writeByte(flags);
			
			// The realm name is written after the flags byte so the reader knows from bit 1
			// whether to read it.
			if (myRealmName != null)
			{
				eos.writeString(myRealmName);
			}
		} // end writeExternal
		
		/// <summary> The nDataGroup class is mutable so needs to be compatible with the
		/// nDataStream class
		/// </summary>
		/// <param name="eis">the stream to read from</param>
		public virtual void  readExternal(fEventInputStream eis)
		{
			myName = eis.readString();
			mySubject = eis.readString();
			// Usage, last message, disconnect time and user object are not on the wire and keep
			// their current values.
			byte flags = eis.readByte();
			if ((flags & 1) != 0)
			{
				myRealmName = eis.readString();
			}
			else
			{
				myRealmName = null;
			}
			
			snoop = ((flags & 2) != 0);
			_isAdmin = ((flags & 4) != 0);
		} // end readExternal
		public bool isSnoop()
		{
			return snoop;
		}
		public void  setSnoop(bool _snoop)
		{
			snoop = _snoop;
		}
	} // end class nDataStream
}
