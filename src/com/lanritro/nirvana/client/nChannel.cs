using System;
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;

namespace com.lanritro.nirvana.client
{
    public class nChannel : nAbstractChannel
    {
        private nDurableManager durableManager;

        protected internal nChannel(nChannelImpl channel) : base(channel)
        {
            durableManager = new nDurableManager(this.getChannel());
        }

        protected internal nEvent writeEvent(nEvent evt)
        {
            return myChannel.writeEvent(evt);
        }

        internal void setupSubscription(nEventListener listener)
        {
            myChannel.setupSubscription(listener);
        }

        /// <summary>
        /// Get the {@link nDurableManager} allowing the user to manage 
        /// <code>named subscribers</code> of the channel
        /// </summary>
        /// <returns>The {@link nDurableManager} instance </returns>
        public nDurableManager getDurableManager()
        {
            return this.durableManager;
        }

        /// <summary>
        /// Returns the channel attributes defined for the channel when the channel was created 
        /// </summary>        
        /// <returns> an nChannelAttributes object with all the channel attributes defined
        /// </returns>
        public nChannelAttributes getChannelAttributes()
        {
            return myChannel.getChannelAttributes();
        }

        protected internal com.lanritro.nirvana.nbase.nChannelAttributes getAttributes()
        {
            return myChannel.getChannelAttributes().myAttributes;
        }

        /// <summary>
        /// Create a nChannelIterator, using this can allow the users to iterate the channels backing store
        /// </summary>
        /// <returns> nChannelIterator allowing iteration of the channels backing store
        /// </returns>
        public nChannelIterator createIterator()
        {
            // Start EID 0 means iteration begins at the start of the backing store. The iterator's
            // cursor begins one below it, at -1.
            return createIterator(null, 0);
        }
        /// <summary>
        /// Create a nChannelIterator, using this can allow the users to iterate the channels backing store
        /// </summary>
        /// <param name="selector"> An event selector that defines criteria for server side filtering
        /// </param>
        /// <returns> nChannelIterator allowing iteration of the channels backing store
        /// </returns>
        public nChannelIterator createIterator(System.String selector)
        {
            return createIterator(selector, 0);
        }
        /// <summary>
        /// Create a nChannelIterator, using this can allow the users to iterate the channels backing store
        /// </summary>
        /// <param name="startEID"> An EID to start iterating from
        /// </param>
        /// <returns> nChannelIterator allowing iteration of the channels backing store
        /// </returns>
        public nChannelIterator createIterator(long startEID)
        {
            return createIterator(null, startEID);
        }
        /// <summary>
        /// Create a nChannelIterator, using this can allow the users to iterate the channels backing store
        /// </summary>
        /// <param name="selector"> An event selector that defines criteria for server side filtering
        /// </param>
        /// <param name="startEID  -"> An EID to start iterating from
        /// </param>
        /// <returns> nChannelIterator allowing iteration of the channels backing store
        /// </returns>
        public nChannelIterator createIterator(System.String selector, long startEID)
        {
            // Passing no durable leaves the iterator's named id at -1, so it never sends a
            // rollback and never tracks unacked events.
            return new nChannelIterator(this, startEID, selector, null);
        }

        /// <summary>
        /// Create a nChannelIterator, using a named durables last acked position 
        /// </summary>
        /// <param name="durable">The {@link nDurable} to use</param>
        /// <returns>nChannelIterator allowing the channel to be iterated</returns>
        public nChannelIterator createIterator(nDurable durable)
        {
            return createIterator(durable, null);
        }

        /// <summary>
        /// Create a nChannelIterator, using a named durables last acked or put position
        /// </summary>
        /// <param name="durable">The {@link nDurable} to use</param>
        /// <param name="selector">A new selector to apply, this will replace the existing selector</param>
        /// <returns>nChannelIterator allowing the channel to be iterated</returns>
        public nChannelIterator createIterator(nDurable durable, String selector)
        {
            try
            {
                // Only shared non-queued durables and serial durables get their selector replaced
                // here; a plain durable keeps whatever selector it already has, and a non-null
                // selector is ignored for it. The cast to nIndexedDurable assumes both of those
                // kinds are indexed durables, and it throws if one is not.
                if ((durable.isShared() && !durable.isQueued()) ||
                               durable.isSerial())
                {
                    if (selector != null)
                    {
                        nIndexedDurable iD = (nIndexedDurable)durable;
                        // A durable whose stored selector is null is never rebuilt, and neither is
                        // one whose selector already matches, so passing the same selector again
                        // costs no rebuild.
                        if (iD.getSelector() != null
                            && !iD.getSelector().Equals(selector))
                        {
                            iD.rebuildSelector(selector);
                        }
                    }
                }
                // The rollback goes out before the iterator is built so that iteration begins from
                // the durable's last acked position and not from events that were delivered but
                // left unacked. The -1 and the shared-or-serial flag are passed through unchanged.
                myChannel.sendNamedRollback(-1, durable.getId(),
                                (durable.isShared() || durable.isSerial()));
            }
            catch (nSessionNotConnectedException s)
            {
            }
            catch (nRequestTimedOutException s)
            {
            }
            catch (nSessionPausedException ep)
            {
            }
            // A start EID of -1 leaves the starting point to the durable's position on the server
            // instead of an explicit EID.
            return new nChannelIterator(this, -1, selector, durable);
        }

        /// <summary>
        /// Returns the Last EID of the channel (The last event received/written to the channel)
        /// 
        /// This may not be the actual event in the backing store, should persistence be configured to run at an interval
        /// 
        /// </summary>
        /// <returns> The last EID written to the channel
        /// </returns>
        public  long getLastEID()
        {
            return myChannel.getLastEID();
        }

        /// <summary>
        /// Returns the Last EID stored on the channels backing store
        /// </summary>
        /// <returns> The last EID of the channels backing store
        /// </returns>
        public  long getLastStoredEID()
        {
            return myChannel.getLastStoredEID();
        }




        /// <summary>
        /// Sends the purge request to the server to remove the event in question.
        /// </summary>
        /// <param name="eidval"> The EID of the event to be removed
        /// </param>
        public void purgeEvent(long eidval)
        {
            purgeEvent(eidval, false);
        }



        /// <summary>
        /// Sends the purge request to the server to remove the event in question.
        /// </summary>
        /// <param name="eidval"> The EID of the event to be removed
        /// </param>
        /// <param name="purgeJoins">A flag to indicate if we also wish to send this purge to any joined destinations</param>
        /// <exception cref="nIllegalArgumentException">Cannot call this method without supplying a valid EID</exception>
        /// <exception cref="nSecurityException">User does not have permission to perform this operation</exception>
        /// <exception cref="nChannelNotFoundException">The server could not find the channel indicated</exception>
        /// <exception cref="nSessionNotConnectedException">The client is not connected to the Nirvana server</exception>
        /// <exception cref="nSessionPausedException">The client has paused all connections</exception>
        /// <exception cref="nNoNetworkException">A network connection to the Nirvana server is not available </exception>
        /// <exception cref="nConnectionAttemptFailedException">A network connection to the Nirvana server is not available</exception>
        public void purgeEvent(long eidval, bool purgeJoins)
        {
            // Zero is a valid EID here; only negative values are rejected. The same range is used
            // for start and end, so exactly one event is purged.
            if (eidval < 0)
                throw new nIllegalArgumentException("EID must be equal or greater then 0");
            // True makes this call wait until the server has finished the purge. The Async
            // variants pass false and return once the request is acknowledged.
            myChannel.purgeEvents(eidval, eidval, null, true, purgeJoins);
        }

        /// <summary>
        /// Sends the purge request to the server to remove the events within the specified range
        /// 
        /// This method will return once the server has purged ALL events in the range specified
        /// </summary>
        /// <param name="startEID"> The start EID of the events to be purged
        /// </param>
        /// <param name="endEID"> The end EID of the events to be purged
        /// </param>
        public void purgeEvents(long startEID, long endEID)
        {
            purgeEvents(startEID, endEID, false);
        }

        /// <summary>
        /// Sends the purge request to the server to remove the events within the specified range
        /// 
        /// This method will return once the server has purged ALL events in the range specified
        /// </summary>
        /// <param name="startEID">The start EID of the events to be purged</param>
        /// <param name="endEID">The end EID of the events to be purged</param>
        /// <param name="purgeJoins">A flag to indicate if we also wish to send this purge to any joined destinations</param>
        /// <exception cref="nIllegalArgumentException">Cannot call this method without supplying a valid EID</exception>
        /// <exception cref="nSecurityException">User does not have permission to perform this operation</exception>
        /// <exception cref="nChannelNotFoundException">The server could not find the channel indicated</exception>
        /// <exception cref="nSessionNotConnectedException">The client is not connected to the Nirvana server</exception>
        /// <exception cref="nSessionPausedException">The client has paused all connections</exception>
        /// <exception cref="nNoNetworkException">A network connection to the Nirvana server is not available </exception>
        /// <exception cref="nConnectionAttemptFailedException">A network connection to the Nirvana server is not available</exception>
        public void purgeEvents(long startEID, long endEID, bool purgeJoins)
        {
            if (startEID < 0)
                throw new nIllegalArgumentException("EID must be equal or greater then 0");
            // Equal start and end are allowed and give a range of one event. The end EID is not
            // checked against the channel's last EID.
            if (startEID > endEID)
                throw new nIllegalArgumentException("StartEID must be equal or less then EndEID");
            myChannel.purgeEvents(startEID, endEID, null, true, purgeJoins);
        }

        /// <summary>
        /// Sends the purge request to the server to remove the events using the specified selector and within the specified range
        /// 
        /// This method will return once the server has purged ALL events in the range specified
        /// </summary>
        /// <param name="startEID"> The start EID of the events to be purged
        /// </param>
        /// <param name="endEID"> The end EID of the events to be purged
        /// </param>
        /// <param name="selector"> A selector defining what events are eligible for purge
        /// </param>
        public void purgeEvents(long startEID, long endEID, System.String selector)
        {
            purgeEvents(startEID, endEID, selector, false);
        }

        /// <summary>
        /// Sends the purge request to the server to remove the events using the specified selector and within the specified range
        /// 
        /// This method will return once the server has purged ALL events in the range specified
        /// </summary>
        /// <param name="startEID">The start EID of the events to be purged</param>
        /// <param name="endEID">The end EID of the events to be purged</param>
        /// <param name="selector">A selector defining what events are eligible for purge</param>
        /// <param name="purgeJoins">A flag to indicate if we also wish to send this purge to any joined destinations</param>
        /// <exception cref="nIllegalArgumentException">Cannot call this method without supplying a valid EID</exception>
        /// <exception cref="nSecurityException">User does not have permission to perform this operation</exception>
        /// <exception cref="nChannelNotFoundException">The server could not find the channel indicated</exception>
        /// <exception cref="nSessionNotConnectedException">The client is not connected to the Nirvana server</exception>
        /// <exception cref="nSessionPausedException">The client has paused all connections</exception>
        /// <exception cref="nNoNetworkException">A network connection to the Nirvana server is not available </exception>
        /// <exception cref="nConnectionAttemptFailedException">A network connection to the Nirvana server is not available</exception>
        public void purgeEvents(long startEID, long endEID, System.String selector, bool purgeJoins)
        {
            if (startEID < 0)
                throw new nIllegalArgumentException("EID must be equal or greater then 0");
            if (startEID > endEID)
                throw new nIllegalArgumentException("StartEID must be equal or less then EndEID");
            // Null is rejected here because a null selector is what the selector-less overloads
            // pass to mean that every event in the range is eligible.
            if (selector == null)
                throw new nIllegalArgumentException("Selector must be a valid String");
            myChannel.purgeEvents(startEID, endEID, selector, true, purgeJoins);
        }

        /// <summary>
        /// Sends the purge request to the server to remove the event in question.
        /// </summary>
        /// <param name="eidval"> The EID of the event to be removed
        /// </param>
        public void purgeEventAsync(long eidval)
        {
            purgeEventAsync(eidval, false);
        }

        /// <summary>
        /// Sends the purge request to the server to remove the event in question.
        /// </summary>
        /// <param name="eidval"> The EID of the event to be removed
        /// </param>
        /// <param name="purgeJoins">A flag to indicate if we also wish to send this purge to any joined destinations</param>
        /// <exception cref="nIllegalArgumentException">Cannot call this method without supplying a valid EID</exception>
        /// <exception cref="nSecurityException">User does not have permission to perform this operation</exception>
        /// <exception cref="nChannelNotFoundException">The server could not find the channel indicated</exception>
        /// <exception cref="nSessionNotConnectedException">The client is not connected to the Nirvana server</exception>
        /// <exception cref="nSessionPausedException">The client has paused all connections</exception>
        /// <exception cref="nNoNetworkException">A network connection to the Nirvana server is not available </exception>
        /// <exception cref="nConnectionAttemptFailedException">A network connection to the Nirvana server is not available</exception>
        public void purgeEventAsync(long eidval, bool purgeJoins)
        {
            if (eidval < 0)
                throw new nIllegalArgumentException("EID must be equal or greater then 0");
            myChannel.purgeEvents(eidval, eidval, null, false, purgeJoins);
        }

        /// <summary>
        /// Sends the purge request to the server to remove the events within the specified range
        /// 
        /// This method will return once the server has acknowledged the request to purge the events. 
        /// The client will not wait for the server to complete the purge process.
        /// </summary>
        /// <param name="startEID"> The start EID of the events to be purged
        /// </param>
        /// <param name="endEID"> The end EID of the events to be purged
        /// </param>
        public void purgeEventsAsync(long startEID, long endEID)
        {
            purgeEventsAsync(startEID, endEID, false);
        }

        /// <summary>
        /// Sends the purge request to the server to remove the events within the specified range
        /// 
        /// This method will return once the server has acknowledged the request to purge the events. 
        /// The client will not wait for the server to complete the purge process.
        /// </summary>
        /// <param name="startEID">The start EID of the events to be purged</param>
        /// <param name="endEID">The end EID of the events to be purged</param>
        /// <param name="purgeJoins">A flag to indicate if we also wish to send this purge to any joined destinations</param>
        /// <exception cref="nIllegalArgumentException">Cannot call this method without supplying a valid EID</exception>
        /// <exception cref="nSecurityException">User does not have permission to perform this operation</exception>
        /// <exception cref="nChannelNotFoundException">The server could not find the channel indicated</exception>
        /// <exception cref="nSessionNotConnectedException">The client is not connected to the Nirvana server</exception>
        /// <exception cref="nSessionPausedException">The client has paused all connections</exception>
        /// <exception cref="nNoNetworkException">A network connection to the Nirvana server is not available </exception>
        /// <exception cref="nConnectionAttemptFailedException">A network connection to the Nirvana server is not available</exception>
        public void purgeEventsAsync(long startEID, long endEID, bool purgeJoins)
        {
            if (startEID < 0)
                throw new nIllegalArgumentException("EID must be equal or greater then 0");
            if (startEID > endEID)
                throw new nIllegalArgumentException("StartEID must be equal or less then EndEID");
            myChannel.purgeEvents(startEID, endEID, null, false, purgeJoins);
        }

        /// <summary>
        /// Sends the purge request to the server to remove the events using the specified selector and within the specified range
        /// 
        /// This method will return once the server has acknowledged the request to purge the events. 
        /// The client will not wait for the server to complete the purge process.
        /// </summary>
        /// <param name="startEID"> The start EID of the events to be purged
        /// </param>
        /// <param name="endEID"> The end EID of the events to be purged
        /// </param>
        /// <param name="selector"> A selector defining what events are eligible for purge
        /// </param>
        public void purgeEventsAsync(long startEID, long endEID, System.String selector)
        {
            purgeEventsAsync(startEID, endEID, selector, false);
        }

        /// <summary>
        /// Sends the purge request to the server to remove the events using the specified selector and within the specified range
        /// 
        /// This method will return once the server has acknowledged the request to purge the events. 
        /// The client will not wait for the server to complete the purge process.
        /// </summary>
        /// <param name="startEID">The start EID of the events to be purged</param>
        /// <param name="endEID">The end EID of the events to be purged</param>
        /// <param name="selector">A selector defining what events are eligible for purge</param>
        /// <param name="purgeJoins">A flag to indicate if we also wish to send this purge to any joined destinations</param>
        /// <exception cref="nIllegalArgumentException">Cannot call this method without supplying a valid EID</exception>
        /// <exception cref="nSecurityException">User does not have permission to perform this operation</exception>
        /// <exception cref="nChannelNotFoundException">The server could not find the channel indicated</exception>
        /// <exception cref="nSessionNotConnectedException">The client is not connected to the Nirvana server</exception>
        /// <exception cref="nSessionPausedException">The client has paused all connections</exception>
        /// <exception cref="nNoNetworkException">A network connection to the Nirvana server is not available </exception>
        /// <exception cref="nConnectionAttemptFailedException">A network connection to the Nirvana server is not available</exception>
        public void purgeEventsAsync(long startEID, long endEID, System.String selector, bool purgeJoins)
        {
            if (startEID < 0)
                throw new nIllegalArgumentException("EID must be equal or greater then 0");
            if (startEID > endEID)
                throw new nIllegalArgumentException("StartEID must be equal or less then EndEID");
            if (selector == null)
                throw new nIllegalArgumentException("Selector must be a valid String");
            myChannel.purgeEvents(startEID, endEID, selector, false, purgeJoins);
        }



        /// <summary>
        /// </summary>
        /// <param name="dest">the channel to which this channel should match
        /// </param>
        /// <param name="selector">an event selector that defines additional criteria for event matching
        /// </param>
        public void joinChannel(nChannel dest, System.String selector)
        {
            // This overload does not check dest for null, so a null dest fails on dest.myChannel
            // with a NullReferenceException and not an nIllegalArgumentException. It uses the same
            // defaults as the others: no routing, hop count 10, and purges replayed.
            myChannel.joinChannel(dest.myChannel, false, 10, selector, true);
        }

        /// <summary>
        /// </summary>
        /// <param name="dest">the channel to which this channel should match
        /// </param>
        public void joinChannel(nChannel dest)
        {
            if (dest == null)
                throw new nIllegalArgumentException("Must supply a valid destination channel");
            // A null selector cannot fail to parse, so the checked selector exception is swallowed
            // here instead of being passed on to the caller.
            try
            {
                myChannel.joinChannel(dest.myChannel, false, 10, null, true);
            }
            catch (nSelectorParserException e)
            {
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="dest">the channel to which this channel should match
        /// </param>
        /// <param name="isRouted">should events that match be routed to the destination icebergs
        /// </param>
        /// <param name="selector">an event selector that defines additional criteria for event matching
        /// </param>
        /// <param name="hopCount">the number of hops an event should travel through a route
        /// </param>
        public void joinChannel(nChannel dest, bool isRouted, int hopCount, System.String selector)
        {
            if (dest == null)
                throw new nIllegalArgumentException("Must supply a valid destination channel");
            myChannel.joinChannel(dest.myChannel, isRouted, hopCount, selector, true);
        }

        /// <summary>
        /// </summary>
        /// <param name="dest">- the channel to which this channel should match
        /// </param>
        /// <param name="isRouted">- should events that match be routed to the destination icebergs
        /// </param>
        /// <param name="selector">- an event selector that defines additional criteria for event matching
        /// </param>
        /// <param name="hopCount">- the number of hops an event should travel through a route
        /// </param>
        /// <param name="allowPurge">- allow this join to also replay any purge events
        /// </param>
        public void  joinChannel(nChannel dest, bool isRouted, int hopCount, System.String selector, bool allowPurge)
        {
            if (dest == null)
                throw new nIllegalArgumentException("Must supply a valid destination channel");
            myChannel.joinChannel(dest.myChannel, isRouted, hopCount, selector, allowPurge);
        }

        /// <summary>
        /// </summary>
        /// <param name="dest">the queue to which this channel should match
        /// </param>
        /// <param name="selector">an event selector that defines additional criteria for event matching
        /// </param>
        public void joinChannel(nQueue dest, System.String selector)
        {
            // As with the channel form above, a null queue fails with a NullReferenceException
            // here and not with the argument exception.
            myChannel.joinChannel(dest.myChannel, false, 10, selector, true);
        }

        /// <summary>
        /// </summary>
        /// <param name="dest">the queue to which this channel should match
        /// </param>
        public void joinChannel(nQueue dest)
        {
            if (dest == null)
                throw new nIllegalArgumentException("Must supply a valid destination queue");
            try
            {
                myChannel.joinChannel(dest.myChannel, false, 10, null, true);
            }
            catch (nSelectorParserException e)
            {
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="dest">the queue to which this channel should match
        /// </param>
        /// <param name="isRouted">should events that match be routed to the destination icebergs
        /// </param>
        /// <param name="selector">an event selector that defines additional criteria for event matching
        /// </param>
        /// <param name="hopCount">the number of hops an event should travel through a route
        /// </param>
        public void joinChannel(nQueue dest, bool isRouted, int hopCount, System.String selector)
        {
            if (dest == null)
                throw new nIllegalArgumentException("Must supply a valid destination queue");
            myChannel.joinChannel(dest.myChannel, isRouted, hopCount, selector, true);
        }


        /// <summary>
        /// This will join this channel only to the archivable portion of a queue.
        /// This must be the destination channel is the queue cannot route, so this 
        /// method will not permit routing of events to the destination, for that you
        /// must specify a join with allowPurge = false
        /// 
        /// Params: 
        /// dest - The destination queue the join will be created to
        /// </summary>
        /// <exception cref="nIllegalArgumentException">Must supply a valid queue</exception>
        /// <exception cref="nSelectorParserException">The supplied selector could not be parsed</exception>
        public void joinChannelToArchive(nQueue dest)
        {
            if (dest == null)
                throw new nIllegalArgumentException("Must supply a valid destination queue");
            try
            {
                // The extra trailing true restricts the join to the queue's archivable portion;
                // routing is fixed to false and the hop count to 10.
                myChannel.joinChannel(dest.myChannel, false, 10, null, true, true);
            }
            catch (nSelectorParserException e)
            {
            }
        }

        /// <summary>
        /// This will join this channel only to the archivable portion of a queue.
        /// This must be the destination channel is the queue cannot route, so this 
        /// method will not permit routing of events to the destination, for that you
        /// must specify a join with allowPurge = false
        /// 
        /// Params: 
        /// dest - The destination queue the join will be created to
        /// selector - A content selector to evaluate when routing events to 
        ///            the join destination
        /// </summary>
        /// <exception cref="nIllegalArgumentException">Must supply a valid queue</exception>
        /// <exception cref="nSelectorParserException">The supplied selector could not be parsed</exception>
        public void joinChannelToArchive(nQueue dest, System.String selector)
        {
            if (dest == null)
                throw new nIllegalArgumentException("Must supply a valid destination queue");
            myChannel.joinChannel(dest.myChannel, false, 10, selector, true, true);
        }

        /// <summary>
        /// Get information on all defined Joins for this channel
        /// 
        /// </summary>
        /// <returns>an array of nJoinInformation objects - one per defined join</returns>
        public nJoinInformation[] getJoinInformation()
        {
            return myChannel.getJoinInformation();
        }

        /// <summary>
        /// </summary>
        /// <param name="destination">the destination of the join to delete
        /// </param>
        public void deleteJoin(nChannel destination)
        {
            if (destination == null)
                throw new nIllegalArgumentException("Must supply a valid destination channel");
            myChannel.deleteJoin(destination.myChannel);
        }

        /// <summary>
        /// </summary>
        /// <param name="destination">the destination of the join to delete
        /// </param>
        public void deleteJoin(nQueue destination)
        {
            if (destination == null)
                throw new nIllegalArgumentException("Must supply a valid destination queue");
            myChannel.deleteJoin(destination.myChannel);
        }

        /// <summary>
        /// Publish an nConsumeEvent to the channel
        /// </summary>
        /// <param name="e"> The nConsumeEvent to publish
        /// </param>
        public void publish(nConsumeEvent e)
        {
            // Priorities run from 0 to 9. An event that carries an out-of-range priority is given
            // the channel's default instead.
            int reqPr = getChannelAttributes().getProperties().getPriority();
            if (e.hasAttributes())
            {
                int i = e.getAttributes().getPriority();
                if ((i < 0) || (i > 9))
                {
                    e.getAttributes().setPriority((byte)reqPr);
                }
            }
            else if (reqPr != 4)
            {
                e.getAttributes().setPriority((byte)reqPr);
            }
            myChannel.publish(e);
        }

        /// <summary>
        /// This method tells the caller whether or not they are subscribed to the channel on the server.
        /// 
        /// A subscription is active when an event listener has either subscribed via the method addSubscriber(nEventListener)
        /// or if you are using a durable subscription setup via setupDurableSubscriber(nEventListener,nDurable)
        /// 
        /// This method does not verify the status of the connection as well as whether or not the server has received the 
        /// subscribe request.
        /// </summary>        
        public bool isSubscribed()
        {
            return myChannel.isSubscribed();
        }


        /// <summary>
        /// Resubscribe the channel with a new selector, used in the case when you have created a
        ///durable channel on the server ( via Enterprise Manager) but this channel
        ///does not have any selector filtering in place They will receive no events until
        ///their subscription is changed via this call.
        ///
        ///It is also useful for non-durable subscribers in that they can change the selector they are
        ///receiving events on, this will happen at any possition in the event flow.
        ///</summary>
        ///<param name="selector">- the new selector to use
        ///</param>
        public void reSubscribe(System.String selector)
        {
           // Locking on the instance serialises all the selector and EID resubscribes, but the
           // nDurable overload below does not take this lock.
           lock (this)
           {
                if (selector == null)
                {
                    throw new nIllegalArgumentException(
                          "Must supply a valid filter");
                }
                // -1 keeps the current position and changes only the selector; the EID overload
                // throws at once for a disconnected session and passes any failure on.
                reSubscribe(selector, -1);
            }
        }




        /// <summary>
        /// If this is a durable subscriber, then they can use this method to redefine the starting
        /// point of the stream they are receiving from the server. The server will send the 
        /// event defined and all subsequent events.
        /// 
        /// Using a value of -2 indicates this is a new-on-subscription style durable, so the server
        ///will send the next event to arrive on the channel. This will either force a rebuild of the 
        ///durable (if previously active) or create a new durable in an inactive state.
        ///
        ///Using a value of -1 will cause the server to look at both the selector and the event ID 
        ///to work out its search start.
        ///
        ///Any other value should follow the EID values used in the java selector API ie lowest EID
        ///minus 1 to one higher than the last one sent.
        ///
        ///Using this will have no affect on a non-durable subscriber
        /// </summary>
        /// <param name="eid">the last eid received by the client
        ///
        /// </param>
        public void reSubscribe(long eid)
        {
            lock (this)
            {
                // The connection is checked before sending so that a disconnected session throws
                // at once instead of queuing the resubscribe.
                if (myChannel.mySession.isConnected() == false)
                {
                    throw new nSessionNotConnectedException();
                }
                // A null selector here means only the start EID is changed.
                myChannel.reSubscribe(null, eid);
            }
        }

        /// <summary>
        /// If this is a durable subscriber, then they can use this method to redefine the starting
        /// point of the stream they are receiving from the server. The server will send the 
        /// event defined and all subsequent events.
        /// 
        /// Using a value of -2 indicates this is a new-on-subscription style durable, so the server
        ///will send the next event to arrive on the channel. This will either force a rebuild of the 
        ///durable (if previously active) or create a new durable in an inactive state.
        ///
        ///Using a value of -1 will cause the server to look at both the selector and the event ID 
        ///to work out its search start.
        ///
        ///Any other value should follow the EID values used in the java selector API ie lowest EID
        ///minus 1 to one higher than the last one sent.
        ///
        ///Using this will have no affect on a non-durable subscriber
        /// </summary>
        /// <param name="selector"></param>
        /// <param name="eid">the last eid received by the client </param>
        public void reSubscribe(System.String selector, long eid)
        {
            lock (this)
            {
                if (myChannel.mySession.isConnected() == false)
                {
                    throw new nSessionNotConnectedException();
                }
                myChannel.reSubscribe(selector, eid);
            }
        }


        /// <summary>
        /// If this is an indexed due, then they can use this method to redefine the starting
        /// point and selector of the stream they are receiving from the server. The server will send the
        /// event defined and all subsequent events.
        /// 
        /// Simply call this with a nDurable using either an EID and Selector of no eid (-1)
        /// and a new selector.
        /// 
        /// The server will reset or redefine the channel subscription (if present) against the 
        /// setup duarable and either open the durable for reading or hold it pending reconnection
        /// </summary>       
        public void reSubscribe(nDurable name, System.String selector)
        {
            // This overload takes no lock, unlike the other reSubscribe overloads.
            if (this.myChannel.mySession.isConnected() == false)
            {
                throw new nSessionNotConnectedException();
            }
            this.myChannel.reSubscribe(name, selector);
        }

        /// <summary>
        /// addSubcriber() method sets up an event listener and will receive events from the 
        /// channel until the listener is removed (removeSubscriber()) or the session is disconnected
        /// </summary>
        /// <param name="nel">- an event listener object to be notified about channel messages
        /// </param>
        public void addSubscriber(nEventListener nel)
        {
            if (nel == null)
                throw new nIllegalArgumentException("Must supply a valid nEventListener");
            try
            {
                // -1 is the subscribe-without-replay position. A paused session or a selector
                // parse error is swallowed, so the call can return without having subscribed.
                addSub(nel, null, -1);
            }
            catch (nSessionPausedException ep)
            {
            }
            catch (nSelectorParserException e)
            {
            }
        }

        /// <summary>
        /// Add a subscriber to the channel using the specified event listener
        /// 
        /// The subscriber will receive the next event to be published on the channel
        /// </summary>
        /// <param name="nel">the event listener object to receive the channel events in the context of the specified subscription type
        /// </param>
        /// <param name="eid">the eid to replay from
        /// </param>
        public void addSubscriber(nEventListener nel, long eid)
        {
            if (nel == null)
                throw new nIllegalArgumentException("Must supply a valid nEventListener");
            // -1 is the lowest EID accepted, and it means no replay from a stored position.
            if (eid < -1)
                throw new nIllegalArgumentException("EID must be equal or greater than -1");
            try
            {
                addSub(nel, null, eid);
            }
            catch (nSelectorParserException e)
            {
            }
        }

        /// <summary>
        /// Add a subscriber to the channel using the specified event listener
        /// 
        /// The subscriber will receive events from the channel that match the set of criteria set out
        /// in the selector
        /// </summary>
        /// <param name="nel">the event listener object to receive the channel events in the context of the specified subscription type
        /// </param>
        /// <param name="selector">- the selector to use to do server side filtering
        /// </param>
        public void addSubscriber(nEventListener nel, System.String selector)
        {
            if (nel == null)
                throw new nIllegalArgumentException("Must supply a valid nEventListener");
            // Selector parse errors from this overload reach the caller; only the overloads
            // without a selector swallow them.
            addSub(nel, selector, -1);
        }

        /// <summary>
        /// Add a subscriber to the channel using the specified event listener
        /// 
        /// The subscriber will receive events from the channel that match the set of criteria set out
        /// in the selector. The subscription will start from the EID defined in the eid parameter.
        /// </summary>
        /// <param name="nel">the event listener object to receive the channel events in the context of the specified subscription type
        /// </param>
        /// <param name="selector">- the selector to use to do server side filtering
        /// </param>
        /// <param name="eid">the eid to replay from
        /// </param>
        public void addSubscriber(nEventListener nel, System.String selector, long eid)
        {
            if (nel == null)
                throw new nIllegalArgumentException("Must supply a valid nEventListener");
            if (eid < -1)
                throw new nIllegalArgumentException("EID must be equal or greater than -1");
            addSub(nel, selector, eid);
        }

        private void addSub(nEventListener nel, System.String selector, long eid)
        {
            myChannel.addSubscriber(nel, selector, eid);
        }

        /// <summary>
        /// addSubscriber(nEventListener nel,nDurable durable)
        /// sets up a subscription to the channel using a named durable object, (doing this will
        /// not cause confirmation of which the position in the stream the User has purviously read
        /// too, and can begin listening to new events (not acknowlegded) or previously read events not
        /// acknowledged.
        /// </summary>
        public void addSubscriber(nEventListener nel, nDurable durable)
        {
            // This overload passes no selector and AutoAck false, so events must be acked
            // explicitly.
            addSubscriber(nel, durable, null, false);
        }


        /// <summary>
        /// addSubscriber(nEventListener nel,nDurable durable)
        /// sets up a subscription to the channel using a named durable object, (doing this will
        /// not cause confirmation of which the position in the stream the User has purviously read
        /// too, and can begin listening to new events (not acknowlegded) or previously read events not
        /// acknowledged.
        /// </summary>
        public void addSubscriber(nEventListener nel,
            nDurable durable, String selector, bool AutoAck)
        {
            if (nel == null)
                throw new nIllegalArgumentException("Must supply a valid nEventListener");
            if (durable == null)
            {
                throw new nIllegalArgumentException(
                    "Must supply a non-null value for the durable instance.");
            }

            // The same selector rebuild rule as createIterator(nDurable, String) applies here:
            // only shared non-queued or serial durables are rebuilt, and only when their existing
            // selector is non-null and different.
            if ((durable.isShared() && !durable.isQueued()) ||
                durable.isSerial())
            {
                if (selector != null)
                {
                    nIndexedDurable iD = (nIndexedDurable)durable;
                    if (iD.getSelector() != null
                        && !iD.getSelector().Equals(selector))
                    {
                        iD.rebuildSelector(selector);
                    }
                }
            }

            myChannel.addSubscriber(nel, durable, selector, AutoAck);

        }

        /// <summary>
        /// This method only validates its arguments and never calls the channel, so no subscription
        /// is made. Its message says "1" while its check allows port 0.
        /// </summary>
        private void addUDPSubscriber(nEventListener nel, System.String selector, long eid, int UDPPort)
        {
            if (nel == null)
                throw new nIllegalArgumentException("Must supply a valid nEventListener");
            if (eid < -1)
                throw new nIllegalArgumentException("EID must be equal or greater than -1");
            if (UDPPort < 0)
                throw new nIllegalArgumentException("UDP Port must be equal or greater than 1");
        }


        /// <summary>
        /// Create a new registered event object, this can be used to perform updates against 
        /// events being held by the merge engine.
        /// This helper function does some basic checking against the current channel
        /// to ensure that it is valid to use the pooling api against it.
        /// 
        /// You will also need to try the connecting the registered event using the
        /// connectRegisteredEvent(nRegisteredEvent aREvent) call on the Session object,
        /// this 
        /// </summary>
        /// <param name="keyValue">The keys value to detect</param>
        /// <returns>A new created registered event</returns>
        public nRegisteredEvent createRegisteredEvent(Object keyValue)
        {
            return createRegisteredEvent(keyValue, false);
        }

        /// <summary>
        /// Create a new registered event object, this can be used to perform updates against 
        /// events being held by the merge engine.
        /// This helper function does some basic checking against the current channel
        /// to ensure that it is valid to use the pooling api against it.
        /// 
        /// You will also need to connect the registered event using the 
        /// createRegisteredEvent call on the Session object allowing this object to receive
        /// events from the server
        /// </summary>
        /// <param name="keyValue">The keys value to detect</param>
        /// <param name="isTransactional">If using the transactional session flag to create a transactional instance</param>
        /// <returns>A new created registered event</returns>
        public nRegisteredEvent createRegisteredEvent(Object keyValue,
            bool isTransactional)
        {
            if (keyValue == null)
                throw new nIllegalArgumentException(
                    "Key value must not be null");
            nChannelPublishKeys[] pubKeys = myChannel.getChannelAttributes().getPublishKeys();
            // The merge engine keys events on exactly one publish key. No keys, or more than one,
            // is rejected before the merge engine check is made.
            if (pubKeys == null)
                throw new nIllegalArgumentException("No publish keys defined");
            if (pubKeys.Length > 1)
            {
                throw new nIllegalArgumentException(
                    "More than 1 key specified in channel attributes");
            }
            if (myChannel.getChannelAttributes().isMergeEngine() == false)
            {
                throw new nIllegalArgumentException(
                    "Channel is not using the merge engine");
            }
            // The array holds exactly one key at this point, so index 0 is always present.
            System.String keyName = pubKeys[0].getName();
            return new nRegisteredEvent(keyName, keyValue, this, isTransactional);
        }



        /// <summary>
        /// removes a particular subscriber from the channel
        /// </summary>
        /// <param name="nel">- the event listener object being used by the subscriber
        /// </param>
        public void removeSubscriber(nEventListener nel)
        {
            if (nel == null)
                throw new nIllegalArgumentException("Must supply a non null nEventListener");
            try
            {
                // The security, not-found, already-subscribed and selector exceptions are
                // swallowed, so removing a listener that was never added returns quietly.
                myChannel.removeSubscriber(nel);
            }
            catch (nSelectorParserException e)
            {
            }
            catch (nSecurityException e)
            {
            }
            catch (nChannelAlreadySubscribedException e)
            {
            }
            catch (nChannelNotFoundException e)
            {
            }
        }

        /// <summary>
        /// removes a particular subscriber from the channel, optionally wait for response ensures the events listener is
        /// removed prior to responding
        /// </summary>
        /// <param name="nel">- the event listener being used
        /// </param>
        /// <param name="waitForResponse">- whether to wait for the server to confirm the removal
        /// </param>
        public void removeSubscriber(nEventListener nel, bool waitForResponse)
        {
            if (nel == null)
                throw new nIllegalArgumentException("Must supply a non null nEventListener");
            try
            {
                myChannel.removeSubscriber(nel, waitForResponse);
            }
            catch (nSelectorParserException e)
            {
            }
            catch (nSecurityException e)
            {
            }
            catch (nChannelAlreadySubscribedException e)
            {
            }
            catch (nChannelNotFoundException e)
            {
            }
        }

        /// <summary>
        /// Pause the subscriber, does not affect subscription to the server but will
        /// set the client channel to buffer its received messages until the subscriber
        /// is resumed.
        /// </summary>
        /// <param name="eventListener">The event listener to pause</param>
        /// <exception cref="nIllegalArgumentException">Must supply a non null nEventListener</exception>
        public void pauseSubscriber(nEventListener eventListener)
        {
            checkListener(eventListener);
            // Pausing applies to the whole client channel and not to the single listener; the
            // listener argument is used only for validation.
            myChannel.handleSubscriberPause(true);
        }


        /// <summary>
        /// Resume subscriber allowing the subscriber the channel buffered when the channel was paused
        /// </summary>
        /// <param name="eventListener">The event listener to resume</param>
        /// <exception cref="nIllegalArgumentException">Must supply a non null nEventListener</exception>
        public void resumeSubscriber(nEventListener eventListener)
        {
            checkListener(eventListener);
            myChannel.handleSubscriberPause(false);
        }

        public bool isSubscriberPaused(nEventListener eventListener)
        {
            checkListener(eventListener);
            return myChannel.isPaused;
        }

        private void checkListener(nEventListener eventListener)
        {
            if (eventListener == null) throw new nIllegalArgumentException("Must supply a non null nEventListener");
            // Only the one listener registered in the channel list passes the check; any other
            // listener, even one subscribed elsewhere, is rejected.
            if (getChannel().getChannelList().getSubscriber() != eventListener)
            {
                throw new nIllegalArgumentException(
                    "Supplied an event listener that does not belong to this channel");
            }
        }


        /// <summary>
        /// Returns the channels name
        /// </summary> 
        public System.String getName()
        {
            return myChannel.ChannelName;
        }




        /// <summary>
        /// Adds an asynchonous connection listener to the channel object to receive channel connect
        /// events (onConnect and onDisconnect)
        /// </summary>
        public void addConnectionListener(nChannelConnectionListener listener)
        {
            addConnectionListener(listener, false);
        }

        /// <summary>
        /// Adds an connection listener (either synchronous or asynchronous) to the channel object to 
        /// receive channel connect events (onConnect and onDisconnect)
        /// </summary>
        /// <param name="listener">The listener to add</param>
        /// <param name="isSync">Indicates if the listener wishes events to be delivered synchronously</param>
        public void addConnectionListener(nChannelConnectionListener listener, bool isSync)
        {
            if (listener == null)
                throw new nIllegalArgumentException("Must supply a valid nChannelConnectionListener");
            myChannel.addConnectionListener(listener, isSync);
        }


        /// <summary>
        /// Remove all connection listener
        /// </summary>
        public void removeConnectionListener()
        {
            // This removes every connection listener, both the synchronous and the asynchronous
            // ones.
            myChannel.removeAllConnectionListener();
        }


        /// <summary>
        /// Removes a particular connection listener
        /// </summary>
        /// <param name="listener">The listener to remove</param>
        public void removeConnectionListener(nChannelConnectionListener listener)
        {
            myChannel.removeConnectionListener(listener);
        }

        /// <summary> Returns the channel type
        /// </summary>	
        public int getType()
        {
            return myChannel.ChannelType;
        }


        protected internal nClientChannelList getChannelList()
        {
            return myChannel.getChannelList();
        }

        /// <summary>
        /// A helper function to convert a nPublished event into a 
        /// nConsumeEvent
        /// </summary>
        /// <param name="pub">The payload to convert</param>
        /// <returns>The newly created nConsumeEvent</returns>
        protected internal nConsumeEvent nPublishedTonConsumeEvent(nPublished pub)
        {
            return nConsumeEventConverter.nPublishedTonConsumeEvent(pub);
        }

        /// <summary>
        /// Retrieves a count of how many events are in the channel
        /// </summary>
        /// <returns>The number of events the channel has</returns>
        public long getEventCount()
        {
            return myChannel.getEventCount();
        }
    }
}
