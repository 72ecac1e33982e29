/*
 * Base for synchronous events that carry a batch of request attributes and, once answered, a batch
 * of response attributes. On the wire each list is preceded by a boolean that says whether it is
 * present. Subclasses decide how requests are created and how their typed array is allocated
 * through the two abstract methods, which performRead calls. Responses can be of several kinds, so
 * each one is written with a one-byte type tag from getResponseAttributeType and rebuilt from that
 * tag by getResponseAttribute; those two mappings must stay in step.
 */
using System.Collections.Generic;
using com.lanritro.foundation.fbase;
using fEventInputStream = com.lanritro.foundation.io.fEventInputStream;
using fEventOutputStream = com.lanritro.foundation.io.fEventOutputStream;
using nBaseClientException = com.lanritro.nirvana.client.nBaseClientException;
using nSecurityException = com.lanritro.nirvana.client.nSecurityException;
namespace com.lanritro.nirvana.nbase.events
{
    public abstract class nBaseBatchedChannel : nSynchronous
    {
        /// <summary>
        /// Request items are serialized without a type tag, because every one is rebuilt by
        /// getRequestAttribute.
        /// </summary>
        protected internal fExternalable[] myRequestAttributes;
        protected internal fExternalable[] myResponseAttributes;
        /// <summary>
        /// Type tags written before each response item; getResponseAttribute and
        /// getResponseAttributeType map between these tags and the response classes.
        /// </summary>
        internal const byte CHANNEL = 0;
        internal const byte SECURITY = 1;
        internal const byte EXCEPTION = 2;
        internal const byte MAKE = 3;
        internal const byte DELETE = 4;
        public abstract fExternalable[] getRequestAttributes(int size);
        public abstract fExternalable getRequestAttribute();
        public nBaseBatchedChannel()
        {
        }
        public nBaseBatchedChannel(int id) : base(id)
        {
        }
        public virtual void setRequestAttributes(fExternalable[] attrib)
        {
            myRequestAttributes = attrib;
        }
        public virtual void setResponseAttributes(fExternalable[] attrib)
        {
            myResponseAttributes = attrib;
        }
        public virtual fExternalable[] getResults()
        {
            return myResponseAttributes;
        }
        public virtual fExternalable[] getRequestAttributes()
        {
            return myRequestAttributes;
        }
        public virtual nChannelAttributes[] getAttributes()
        {
            // The result has one slot per response, so its positions match the response list, and
            // slots for anything other than channel attributes stay null. Responses [channel,
            // security] give [attributes, null]. myResponseAttributes must be set before this is
            // called.
            nChannelAttributes[] attribs = new nChannelAttributes[myResponseAttributes.Length];
            for (int ctr = 0; ctr < myResponseAttributes.Length; ctr++)
            {
                if (myResponseAttributes[ctr] is nChannelAttributes)
                {
                    attribs[ctr] = (nChannelAttributes)myResponseAttributes[ctr];
                }
            }
            return attribs;
        }
        public virtual nBaseClientException[] getExceptions()
        {
            // Uses the same positional layout as getAttributes, so responses [channel, security]
            // give [null, nSecurityException]. Exception events are turned into client exceptions
            // through the exception factory, using their id and message.
            nBaseClientException[] exceptions = new nBaseClientException[myResponseAttributes.Length];
            for (int ctr = 0; ctr < myResponseAttributes.Length; ctr++)
            {
                if (myResponseAttributes[ctr] is nExceptionEvent)
                {
                    nExceptionEvent ex = (nExceptionEvent)myResponseAttributes[ctr];
                    nBaseClientException bce = nExceptionFactory.getException(ex.getExceptionId(), ex.getMessage());
                    exceptions[ctr] = bce;
                }
                if (myResponseAttributes[ctr] is nSecurity)
                {
                    nSecurity sec = (nSecurity)myResponseAttributes[ctr];
                    exceptions[ctr] = new nSecurityException(sec.getMessage());
                }
            }
            return exceptions;
        }
        protected internal virtual fExternalable getResponseAttribute(byte type)
        {
            switch (type)
            {
                case CHANNEL:
                return new nChannelAttributes();
                case SECURITY:
                return new nSecurity();
                case EXCEPTION:
                return new nExceptionEvent();
                case MAKE:
                return new nMakeChannel();
                case DELETE:
                return new nDeleteChannel();
            }
            return null;
        }
        protected internal virtual byte getResponseAttributeType(fExternalable attr)
        {
            if (attr is nChannelAttributes)
            {
                return CHANNEL;
            }
            if (attr is nSecurity)
            {
                return SECURITY;
            }
            if (attr is nExceptionEvent)
            {
                return EXCEPTION;
            }
            if (attr is nMakeChannel)
            {
                return MAKE;
            }
            if (attr is nDeleteChannel)
            {
                return DELETE;
            }
            return 8;
        }
        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            if (ois.readBoolean())
            {
                int reqCount = ois.readInt();
                List<fExternalable> requests = new List<fExternalable>();
                for (int ctr = 0; ctr < reqCount; ctr++)
                {
                    fExternalable request = getRequestAttribute();
                    request.readExternal(ois);
                    requests.Add(request);
                }
                // The subclass allocates the array so that it has the subclass's element type.
                // Only as many items as both the array and the list can hold are copied.
                myRequestAttributes = getRequestAttributes(requests.Count);
                for (int ctr = 0; ctr < myRequestAttributes.Length && ctr < requests.Count; ctr++)
                {
                    myRequestAttributes[ctr] = requests[ctr];
                }
            }
            if (ois.readBoolean())
            {
                int count = ois.readInt();
                List<fExternalable> responses = new List<fExternalable>();
                for (int ctr = 0; ctr < count; ctr++)
                {
                    // Each response is preceded by its type tag, which chooses the class to read
                    // into.
                    byte type = ois.readByte();
                    fExternalable response = getResponseAttribute(type);
                    response.readExternal(ois);
                    responses.Add(response);
                }
                myResponseAttributes = responses.ToArray();
            }
        }
        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            // The presence boolean lets a null list come back as null rather than as an empty
            // list, because performRead skips the list when the boolean is false.
            oos.writeBoolean(myRequestAttributes != null);
            if (myRequestAttributes != null)
            {
                oos.writeInt(myRequestAttributes.Length);
                for (int ctr = 0; ctr < myRequestAttributes.Length; ctr++)
                {
                    myRequestAttributes[ctr].writeExternal(oos);
                }
            }
            oos.writeBoolean(myResponseAttributes != null);
            if (myResponseAttributes != null)
            {
                oos.writeInt(myResponseAttributes.Length);
                for (int ctr = 0; ctr < myResponseAttributes.Length; ctr++)
                {
                    oos.writeByte(getResponseAttributeType(myResponseAttributes[ctr]));
                    myResponseAttributes[ctr].writeExternal(oos);
                }
            }
        }
    }
}
