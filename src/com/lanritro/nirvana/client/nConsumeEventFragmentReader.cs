/*
 * An event listener that joins fragmented events before passing them to the wrapped listener. A
 * first fragment carries "nrvpub.fragments", the index of the last fragment, and starts a new
 * list. Later fragments carry "nrvpub.fragementcount" and are appended until that index equals the
 * stored count. The data is then concatenated in arrival order and passed on as one event. Events
 * with no properties, or with neither key, pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace com.lanritro.nirvana.client
{
    [Obsolete("Message fragment is not supported in UM hence this class is deprecated as of version 10.7 and will be removed in the subsequent release")]
    public  class nConsumeEventFragmentReader :nEventListener
    {
        private nEventListener myListener;
        private List<nConsumeEvent> myEvents;
        /// <summary>
        /// Kept between calls: count is the last fragment index being awaited, and buffSize is the
        /// running byte total of the buffered fragments.
        /// </summary>
        private int count;
        private int buffSize;
        public nConsumeEventFragmentReader(nEventListener listener)
        {
            myListener = listener; 
        }
        public  void go(nConsumeEvent evt)
        {

            nConsumeEvent response = evt;

            if (evt.getProperties() != null)
            {
                if (evt.getProperties().containsKey("nrvpub.fragments"))
                {
                    // A new first fragment discards any partly collected list.
                    myEvents = new List<nConsumeEvent>();
                    count = evt.getProperties().getInt("nrvpub.fragments");
                    myEvents.Add(evt);
                    buffSize = evt.getEventData().Length;

                    return;
                }
                if (evt.getProperties().containsKey("nrvpub.fragementcount"))
                {
                    int cur = evt.getProperties().getInt("nrvpub.fragementcount");
                    // Example: 2500 bytes split at 1000 gives count 2. Fragment 0 was taken above,
                    // fragment 1 is buffered, and fragment 2 completes a 2500-byte buffer.
                    if (cur != count)
                    {
                        buffSize = buffSize + evt.getEventData().Length;
                        myEvents.Add(evt);
                        return;
                    }
                    else
                    {
                        myEvents.Add(evt);
                        buffSize = buffSize + evt.getEventData().Length;
                        byte[] buff = new byte[buffSize];
                        int offset = 0;
                        for (int i = 0; i < myEvents.Count(); i++)
                        {
                            var ev = myEvents.ElementAt(i);
                            System.Array.Copy(ev.getEventData(), 0, buff, offset, ev.getEventData().Length);
                            offset = offset + ev.getEventData().Length;
                        }
                        var orig_evt = myEvents.ElementAt(0);

                        String tag = null;

                        // A tag in the first fragment means the rebuilt event gets only tag and
                        // data. Otherwise it keeps the first fragment's properties, with the two
                        // fragment keys removed.
                        if (orig_evt.getProperties().containsKey("nrvpub.tag"))
                        {
                            tag = orig_evt.getProperties().getString("nrvpub.tag");
                        }
                        if (tag == null)
                        {

                            nEventProperties props = orig_evt.getProperties();
                            props.remove("nrvpub.fragments");
                            props.remove("nrvpub.fragementcount");
                            response = new nConsumeEvent(orig_evt.getProperties(), buff);
                        }
                        else
                        {
                            response = new nConsumeEvent(tag, buff);
                        }
                        // The event ID and header come from the last fragment.
                        response.setEventID(evt.getEventID());
                        response.setHeader(evt.getHeader());

                    }
                }
            }

            myListener.go(response);
        }

    }
}
