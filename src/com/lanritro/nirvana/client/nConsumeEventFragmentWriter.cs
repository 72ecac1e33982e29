/*
 * Publishes an event, splitting data longer than the maximum size into consecutive fragments that
 * nConsumeEventFragmentReader can join again. Fragments go straight through an nEventPublisher or,
 * when built with a channel store, into one transaction that is committed after the last fragment.
 * Data no longer than the limit is published as one event the same way. Each constructor sets only
 * one of myStore and myPublisher, and publish branches on whether myPublisher is null.
 */
using System;
namespace com.lanritro.nirvana.client
{
    [Obsolete("Message fragment is not supported in UM hence this class is deprecated as of version 10.7 and will be removed in the subsequent release")]
    public class nConsumeEventFragmentWriter
    {
        private nAbstractChannel myStore;
        private nEventPublisher myPublisher;
        private int mySize;

        public nConsumeEventFragmentWriter(nAbstractChannel store, int maxSize)
        {
            if (maxSize <= 0)
            {
                throw new nIllegalArgumentException(
                    "Max size is the number of bytes per event to be sent to the server, must be greater then 0");
            }
            if (store == null)
            {
                throw new nIllegalArgumentException("Null store");
            }
            myStore = store;
            mySize = maxSize;
        }

        public nConsumeEventFragmentWriter(nEventPublisher pub, int maxSize)
        {
            if (maxSize <= 0)
            {
                throw new nIllegalArgumentException(
                    "Max size is the number of bytes per event to be sent to the server, must be greater then 0");
            }
            if (pub == null)
            {
                throw new nIllegalArgumentException("Null store");
            }
            myPublisher = pub;
            mySize = maxSize;
        }

        public void publish(nConsumeEvent evt)
        {
            if (evt == null)
            {
                throw new nIllegalArgumentException("Null event");
            }
            if (evt.getEventData() == null)
            {
                throw new nIllegalArgumentException("Null event data");
            }
            byte[] data = evt.getEventData();

            if (data.Length > mySize)
            {
                // Parts is the data size divided by maxSize, rounded up: 2500 bytes at 1000 gives
                // 2 with a remainder, so 3 parts.
                int parts = data.Length/mySize;
                if (data.Length%mySize != 0)
                {
                    parts = parts + 1;
                }

                // The first fragment carries the event's properties when it has any; otherwise it
                // carries the event tag under "nrvpub.tag".
                bool edit = (evt.getProperties() != null);
                nEventProperties hackProps;
                if (edit)
                {
                    hackProps = new nEventProperties(evt.getProperties());
                }
                else
                {
                    hackProps = new nEventProperties();
                    hackProps.put("nrvpub.tag", evt.getEventTag());
                }
                // Stores the index of the last fragment, parts - 1, which the reader waits for.
                hackProps.put("nrvpub.fragments", (parts - 1));

                nTransaction tx = null;
                if (myPublisher == null)
                {
                    tx = nTransactionFactory.create(new nTransactionAttributes(myStore));
                }
                int size = mySize;
                for (int loop = 0; loop < parts; loop++)
                {
                    // Only the final part can be short: at 2500 and 1000, part 2 gets 2500 - 2000
                    // = 500 bytes.
                    if (((loop + 1)*mySize) > data.Length)
                    {
                        size = data.Length - ((loop)*mySize);
                    }
                    byte[] buffer = new byte[size];
                    System.Array.Copy(data, loop*mySize, buffer, 0, buffer.Length);
                    // Every fragment is tagged with its zero-based index.
                    hackProps.put("nrvpub.fragementcount", loop);
                    nConsumeEvent fragment = new nConsumeEvent(hackProps, buffer);
                    if (myPublisher == null)
                    {
                        tx.publish(fragment);
                    }
                    else
                    {
                        myPublisher.publish(fragment);
                    }
                    // Later fragments start from empty properties, so only the first carries the
                    // fragment count and the original properties or tag.
                    hackProps = new nEventProperties();
                }

                // The commit comes after the whole loop, so all fragments go out in one
                // transaction.
                if (myPublisher == null)
                {
                    tx.commit();
                }
            }
            else
            {
                if (myPublisher == null)
                {
                    var tx = nTransactionFactory.create(new nTransactionAttributes(myStore));
                    tx.publish(evt);
                    tx.commit();
                }
                else
                {
                    myPublisher.publish(evt);
                }
            }
        }
    }
}
