using System;
using com.lanritro.foundation;
using com.lanritro.foundation.collections;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;

namespace com.lanritro.foundation.security
{
	/// <summary>
	/// Pairs one subject with a privilege bit mask; its wire form is the subject followed by an
	/// 8-byte long.
	/// </summary>
	public class fAclEntry : fBaseTransportObject
	{
		private fSubject mySubject;
		private long myPriv;
		
		private String myKey;
		
		public fAclEntry(fSubject subject, long priv)
		{
			mySubject = subject;
			myPriv = priv;
		}
		
		public fAclEntry()
		{
			// -1 marks that no privilege is set until readExternal fills it in.
			myPriv = -1;
		}
		
		public override void  readExternal(fEventInputStream ois)
		{
			// parseFromExternal may return an fAclGroup, depending on the type tag on the wire.
			mySubject = fSubject.parseFromExternal(ois);
			myPriv = ois.readLong();
		}
		
		/// <summary>
		/// Field order must match readExternal: subject first, then the privilege long.
		/// </summary>
		public override void  writeExternal(fEventOutputStream oos)
		{
			mySubject.writeExternal(oos);
			oos.writeLong(myPriv);
		}
		
		public virtual int getSize()
		{
			// Size is the subject size plus 8 bytes for the privilege.
			return mySubject.getSize() + sLongSize;
		}
		
		public virtual fSubject getSubject()
		{
			return mySubject;
		}
		
		public virtual long getPriv()
		{
			return myPriv;
		}
		
		public virtual void  setPriv(long priv)
		{
			myPriv = priv;
		}
		
		public override bool Equals(Object test)
		{
			String subString = null;
			// Another entry is compared by its subject, so two entries with different privileges
			// but the same subject count as equal.
			if (test is fAclEntry)
				test = (((fAclEntry) test).mySubject);
			
			if (test is fSubject)
			{
				subString = ((fSubject) test).ToString();
			}
			else if (test is String)
			{
				subString = (String) test;
			}
			else
			{
				/*
				* Check for the other user & group objects...
				*/
				return false;
			}
			String mySubString = mySubject.ToString();
			// Compares this subject's full key with the other subject's full key, or with the
			// given string.
			return (mySubString.CompareTo(subString) == 0);
		}
		
		public virtual bool lessThan(Object test)
		{
			String subString = null;
			if (test is fAclEntry)
				test = (((fAclEntry) test).mySubject);
			
			if (test is fSubject)
			{
				subString = ((fSubject) test).ToString();
			}
			else if (test is String)
			{
				subString = (String) test;
			}
			else
			{
				/*
				* Check for the other user & group objects...
				*/
				return (test.GetHashCode() > GetHashCode());
			}
			String mySubString = mySubject.ToString();
			// Ordering is by ordinal-free string CompareTo on the same full keys used by Equals.
			return (mySubString.CompareTo(subString) < 0);
		}
		
		public new bool Equals(long aLong)
		{
			return false;
		}
		
		public virtual bool lessThan(long aLong)
		{
			return false;
		}
	}
}
