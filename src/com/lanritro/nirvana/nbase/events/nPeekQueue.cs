/*
 * A queue peek request or reply for one channel. It carries the current index, window size, a more
 * flag, a filter string and a window of nPublished events. performWrite sends the window as a
 * count followed by each event, and performRead rebuilds the array from that count.
 */
using System;
using System.Collections.Generic;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nPeekQueue : nCachedChannelAttributes
    {
        protected int myCurrentIdx;
        protected String myFilter;
        protected bool MYhasMore;
        protected nPublished[] myWindow;
        protected int myWindowSize;

        public nPeekQueue()
        { }

        public nPeekQueue(nChannelAttributes attrib, int idx, int size,
                                   bool more, String filter)
            : base(nEventFactory.QUEUE_PEEK, attrib.getUniqueId())
        {
            myCurrentIdx = idx;
            myWindowSize = size;
            MYhasMore = more;
            myFilter = filter;
        }

        public override nEvent createInstance()
        {
            return new nPeekQueue();
        }

        public bool hasMore()
        {
            return MYhasMore;
        }

        public int getIndex()
        {
            return myCurrentIdx;
        }

        public void setIndex(int idx)
        {
            myCurrentIdx = idx;
        }

        public int getWindowSize()
        {
            return myWindowSize;
        }

        public void setWindowSize(int size)
        {
            myWindowSize = size;
        }

        public void setHasMore(bool flag)
        {
            MYhasMore = flag;
        }

        public String getSelector()
        {
            return myFilter;
        }

        public nPublished[] getWindow()
        {
            return myWindow;
        }

        public void setWindow(nPublished[] window)
        {
            myWindow = window;
        }

        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            myCurrentIdx = ois.readInt();
            myWindowSize = ois.readInt();
            MYhasMore = ois.readBoolean();
            myFilter = ois.readString();
            int len = ois.readInt();
            // A count of 0 or less leaves myWindow as it was, which is null on an instance from
            // createInstance, so an empty window arrives as null.
            if (len > 0)
            {
                List<nPublished> window = new List<nPublished>();
                for (int i = 0; i < len; i++)
                {
                    window.Add((nPublished)ois.readEvent());
                }
                myWindow = window.ToArray();
            }
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            // Writes through the getters; getSelector returns myFilter, so the filter travels in
            // the selector slot.
            oos.writeInt(getIndex());
            oos.writeInt(getWindowSize());
            oos.writeBoolean(hasMore());
            oos.writeString(getSelector());
            // A null window is sent as count 0 and the method stops there; a window of three
            // events gives a count of 3 followed by the three events.
            if (myWindow == null)
            {
                oos.writeInt(0);
                return;
            }
            oos.writeInt(myWindow.Length);
            for (int i = 0; i < myWindow.Length; i++)
            {
                oos.writeEvent(myWindow[i]);
            }
        }
    }
}
