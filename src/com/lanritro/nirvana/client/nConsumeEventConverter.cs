/*
 * Translates between nConsumeEvent and the nPublished request form in both directions, carrying
 * tag, data, property dictionary, TTL, persistence, transient flag and header. Going out, the tag
 * is UTF-8 encoded and the dictionary is optionally cloned. Coming back, the factory is chosen by
 * the header's message type and by whether a dictionary is present, and then ID, signature and
 * flags are set on the new event.
 */
using com.lanritro.nirvana.nbase.events;
using com.lanritro.foundation.fbase;
using System;
using com.lanritro.foundation;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.client
{
    internal class nConsumeEventConverter
    {
        private static System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
        internal static nPublished nConsumeEventToPublishRequest(nConsumeEvent p_event, long p_chanUniqueID,
                                                                 bool cloneDictionary)
        {
            // The header byte passed to nPublished is 0; the event's own header object is applied
            // afterwards with setHeader.
            byte header = 0;

            fEventDictionary myDict = null;
            if(p_event.getProperties() != null)
            {
                // With cloneDictionary, a new fEventDictionary is filled by copy(..., true).
                // Otherwise the request holds the event's own dictionary object, so edits through
                // either side are seen by both.
                if(cloneDictionary)
                {
                    myDict = new fEventDictionary();
                    myDict.copy(p_event.getProperties().myDictionary, true);
                }
                else
                {
                    myDict = p_event.getProperties().myDictionary;
                }
            }

            byte[] tmpTagArr = null;
            String tag = p_event.getEventTag();
            // A null tag stays a null byte array; any other tag is sent as its UTF-8 bytes.
            if (tag != null)
            {
                try
                {
                    tmpTagArr = encoding.GetBytes(tag);

                }
                catch (Exception e)
                {
                    tmpTagArr = encoding.GetBytes(tag);
                }
            }

            // No signature is attached to the outgoing request.
            byte[] sign = null;
            nPublished result = new nPublished(p_chanUniqueID, tmpTagArr,
                                               p_event.getEventData(), header, myDict, p_event
                                                                                           .getTTL(), p_event
                                                                                                          .isPersistant
                                                                                                          (), sign);
            result.setTransient(p_event.isTransient());
            result.setHeader(p_event.getHeader());
            return result;
        }

        internal static nConsumeEvent nPublishedTonConsumeEvent(nPublished p_event)
        {
            nConsumeEvent returnEvent = null;
            // For message type 6, nProtobufEventFactory builds the event from tag, data, header
            // type, TTL and persistence; any dictionary is not passed to it.
            if (p_event.getHeader() != null && p_event.getHeader().getMessageType() == 6)
            {
                returnEvent = nProtobufEventFactory.create(p_event.getTag(), p_event.getData(),
                                                           p_event.getHeader().getType(), p_event.getTTL(),
                                                           p_event.isPersistant());
            }
            else if (p_event.getDictionary() != null)
            {
                // A dictionary is wrapped as nEventProperties, and the tagged or untagged factory
                // overload is chosen by whether the tag is null.
                nEventProperties properties = new nEventProperties(p_event.getDictionary());
                if (p_event.getTag() != null)
                {
                    returnEvent = nConsumeEventFactory.create(p_event.getTag(), properties, p_event.getData(),
                                                              p_event.getTTL(), p_event.isPersistant());
                }
                else
                {
                    returnEvent = nConsumeEventFactory.create(properties, p_event.getData(), p_event.getTTL(),
                                                              p_event.isPersistant());
                }
            }
            else
            {
                // With neither, the event is built from tag and data alone.
                returnEvent = nConsumeEventFactory.create(p_event.getTag(), p_event.getData(), p_event.getTTL(),
                                                          p_event.isPersistant());
            }
            returnEvent.setEventID(p_event.getEID());
            // The signature is copied only when one is present.
            if (p_event.getSignature() != null)
            {
                returnEvent.setSignature(p_event.getSignature());
            }
            returnEvent.setTransient(p_event.isTransient());
            returnEvent.setEndOfChannel(p_event.isEndOfChannel());
            returnEvent.setHeader(p_event.getHeader());
            return returnEvent;
        }
    }
}
