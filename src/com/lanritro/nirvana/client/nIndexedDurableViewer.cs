/*
 * Pages through a durable's stored events. next() serves events from a local buffer, and when the
 * buffer is empty it asks the server, through an nIndexedDurableViewerEvent, for events after the
 * last id it returned, converting each nPublished to an nConsumeEvent. The viewer registers with
 * the durable on creation and deregisters once on close, and both public calls lock on the
 * instance.
 */
using System.Collections.Generic;

using com.lanritro.nirvana.nbase.events;

namespace com.lanritro.nirvana.client
{
	class nIndexedDurableViewer : nDurableViewer
	{
		private long topicId;
		private long durableId;
		private long currentEid;
		private List<nConsumeEvent> events;
		private bool closed;

		internal nIndexedDurableViewer(nIndexedDurable durable) : base(durable)
		{
			topicId = durable.getChannelId();
			durableId = durable.getId();
			
			// Stays -1 until an event has been returned, so the first request starts from -1.
			currentEid = -1;
			events = new List<nConsumeEvent>();
			closed = false;
			durable.viewerAdded(this);
		}

		public override void close()
		{
			lock(this)
			{
				// Closing twice is a no-op, so viewerDeleted runs only once.
				if(!closed) 
				{
					closed = true;
					durable.viewerDeleted(this);

					events.Clear();
				}
			}
		}

		public override nConsumeEvent next()
		{
			lock(this)
			{
				if (closed) throw new nIllegalStateException("Durable viewer has already been closed.");

				if(events.Count == 0)
				{
					loadEvents();
				}
				if(events.Count > 0)
				{
					nConsumeEvent evt = events[0];
					events.RemoveAt(0);
					currentEid = evt.getEventID();
					return evt;
				}
				// Returned when the server supplies no events; a later call retries from the same
				// currentEid.
				return null;
			}
		}

		private void loadEvents() 
		{
			nIndexedDurableViewerEvent req = new nIndexedDurableViewerEvent(1, topicId, durableId);
			req.setCurrentEid(currentEid);

			nEvent response = writeEvent(req);
			// A reply of any other kind adds nothing, and next then returns null.
			if(response is nIndexedDurableViewerEvent)
			{
				List<nPublished> events = ((nIndexedDurableViewerEvent)response).getEvents();
				if(events != null)
				{
					foreach(nPublished e in events)
					{
						this.events.Add(nConsumeEventConverter.nPublishedTonConsumeEvent(e));
					}
				}
			}
			// The channel-not-found and unknown-realm ids map to specific exceptions. Any other
			// server exception is reported as an illegal state.
			if(response is nExceptionEvent)
			{
				nExceptionEvent exception = (nExceptionEvent)response;
				if(exception.getExceptionId() == nbase.nExceptionFactory.nChannelNotFound) throw new nChannelNotFoundException(exception.getMessage());
				if(exception.getExceptionId() == nbase.nExceptionFactory.nUnknownRealm) throw new nUnknownRemoteRealmException(exception.getMessage());
				throw new nIllegalStateException(exception.getMessage());
			}
			return;
		}
	}
}
