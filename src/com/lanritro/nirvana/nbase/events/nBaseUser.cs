/*
 * Base for synchronous events about a single channel; it holds that channel's attributes and
 * serializes them after the base fields.
 */
using System;
using fLogger = com.lanritro.foundation.fbase.fLogger;
using fEventInputStream = com.lanritro.foundation.io.fEventInputStream;
using fEventOutputStream = com.lanritro.foundation.io.fEventOutputStream;
namespace com.lanritro.nirvana.nbase.events
{
    public abstract class nBaseUser : nSynchronous
    {
        protected nChannelAttributes myChannelAttributes;
        public nBaseUser()
        {
        }
        public nBaseUser(int id, nChannelAttributes attrib) : base(id)
        {
            try
            {
                this.myChannelAttributes = attrib;
            }
            catch (Exception e)
            {
                fLogger.log.report(fLogger.sFailure, "nBaseUser error :" + e.Message);
            }
        }
        public void setChannelAttributes(nChannelAttributes attrib)
        {
            try
            {
                this.myChannelAttributes = attrib;
            }
            catch (Exception e)
            {
                fLogger.log.report(fLogger.sFailure, "nBaseUser error :" + e.Message);
            }
        }
        public nChannelAttributes getChannelAttributes()
        {
            try
            {
                return myChannelAttributes;
            }
            catch (Exception e)
            {
                fLogger.log.report(fLogger.sFailure, "nBaseUser error :" + e.Message);
            }
            return null;
        }
        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            // A new attributes object is always created for reading, so an instance passed to the
            // constructor or setter is never overwritten by incoming data.
            myChannelAttributes = new nChannelAttributes();
            myChannelAttributes.readExternal(ois);
        }
        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            // The attributes must be set before writing, because the default constructor leaves
            // them null.
            myChannelAttributes.writeExternal(oos);
        }
    }
}
