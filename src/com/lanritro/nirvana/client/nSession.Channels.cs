namespace com.lanritro.nirvana.client
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using com.lanritro.foundation.fbase;
	using com.lanritro.foundation.collections;
	using com.lanritro.nirvana.nbase;
	using com.lanritro.nirvana.nbase.events;
	
	/// <summary>
	/// Represents a connection between a Nirvana client and the Nirvana server. Sessions are either local, remote or shared local depending on attributes given during
	/// their creation. A Session is analogous to Unix pipe locations. All operations on nChannels and nQueues are created using a Session object. 
	/// Sessions are locked to a particular version of the API
	/// <p>It should be noted that local shared memory sessions are implemented on the server
	/// as session connections. This means that a shared memory client connection is a hybrid between the connection semantics of a remote client and that of a
	/// local client. IE> Server side listeners respond to remote client connections while actually maintaining a local type connection to the server</p>
	/// </summary>
	/// <seealso cref="nChannelAttributes">
	/// </seealso>
	/// <seealso cref="nChannel">
	/// </seealso>
	/// <seealso cref="nQueue">
	/// </seealso>
	/// <seealso cref="nSessionFactory">
	/// </seealso>
	public partial class nSession:System.IComparable
	{
		/// <summary>
		/// Creates one or more nChannels or nQueues on the Nirvana server.
		/// <p>If any one channel creation fails to do the naming conflict with within the Nirvana Nexus and nChannel.DEFAULT_CHANNEL_PROTECTION level,
		/// the entire request is rolled back and the channel that caused the request to failed can be found within the nCreateResult by calling nCreateResult.getChannelAttributes().getName()</p>
		/// <p>This call is atomic and as such all channels will be created and registered before responses are sent back to interested clients. The duration of a create call could vary
		/// between the amount of channels created in a session and the the different levels of protection specified. This means that channel creation (especially with naming conflict level for protection,i.e. nChannelAttributes.NAMING_PROTECTION) should be limited to
		/// not more than 50 channels per request.</p>
		/// </summary>
		/// <returns> An array of nCreateResult's each element containing information about that channel creation</returns>
		/// <param name="attr">An array of nChannelAttributes defining each channels properties
		/// </param>
		/// <exception cref="nNameSpaceConflictException">thrown if a channel with given attributes already
		/// exists in the Nirvana Nexus
		/// </exception>
		/// <exception cref="nIllegalArgumentException">thrown the attr list is null or empty or if the nChannelAttributes elements are null
		/// </exception>
		/// <exception cref="nBaseClientException">thrown if error occured within Nirvana client API.
		/// </exception>
		/// <exception cref="nUnknownRemoteRealmException">thrown if a remote realm is specifed but does not exist.
		/// </exception>
		public virtual nCreateResult[] create(nChannelAttributes[] attr)
		{
			if (attr == null || attr.Length == 0)
			{
				throw new nIllegalArgumentException("Must supply a valid non null or empty array of nChannelAttributes");
			}
			nMakeChannel[] chParams = new nMakeChannel[attr.Length];
			int i;
			for (i = 0; i < attr.Length; i++)
			{
				if (attr[i] == null)
				{
					throw new nIllegalArgumentException("Provide a valid non null nChannelAttributes element inside array");
				}
				// Mode 101 marks a queue. Queue attributes are validated before anything is sent,
				// so an invalid queue fails the whole batch locally.
				if (attr[i].getChannelMode() == 101)
				{
					checkQueueAttributes(attr[i]);
				}
				chParams[i] = new nMakeChannel(attr[i].myAttributes);
			}
			nEvent req = new nMakeChannels(chParams);
			nEvent answ = writeEvent(req);
			if (answ is nMakeChannels)
			{
				nMakeChannels queueResponse = (nMakeChannels) answ;
				fExternalable[] results = queueResponse.getResults();
				nBaseClientException[] exep = queueResponse.getExceptions();
				// The result array is sized from the server's results and indexed in parallel with
				// attr and exep. This assumes the server answers in request order with one slot
				// per request.
				nCreateResult[] retval = new nCreateResult[results.Length];
				for (int n2 = 0; n2 < results.Length; n2++)
				{
					if (results[n2] is nMakeChannel)
					{
						com.lanritro.nirvana.nbase.nChannelAttributes aa = ((nMakeChannel) results[n2]).getChannelAttributes();
						nChannelImpl localCI = new nChannelImpl(aa, this);
						nClientChannelList listItem = new nClientChannelList(localCI);
						listItem.setAttributes(aa);
						try
						{
						    // The remove-then-add pair replaces any cached entry with the same
						    // unique id, so the newest server attributes win. Any exception is
						    // swallowed, so a cache failure never fails the create.
						    lock (channelList) {
						        channelList.Remove(listItem.getAttributes().getUniqueId());
						        channelList.Add(listItem.getAttributes().getUniqueId(), listItem);
						    }
						}
						catch (Exception)
						{
							
						}
						// Mode 100 is a channel and any other mode is wrapped as a queue.
						if (aa.getChannelMode() == 100)
						{
							retval[n2] = new nCreateResult(new nChannelAttributes(aa), new nChannel(localCI));
						}
						else
						{
							retval[n2] = new nCreateResult(new nChannelAttributes(aa), new nQueue(localCI));
						}
					}
					else
					{
						// A non-nMakeChannel result marks a failure. The caller's own attributes
						// are reported together with the exception at the same index.
						retval[n2] = new nCreateResult(attr[n2], exep[n2]);
					}
				}
				return retval;
			}
			else if (answ is nSecurity)
			{
				nSecurity security = (nSecurity) answ;
				throw new nSecurityException(security.getMessage());
			}
			else if (answ is nExceptionEvent)
			{
				nExceptionEvent error = (nExceptionEvent) answ;
				nBaseClientException e = null;
				e = nExceptionFactory.getException(error.getExceptionId(), error.getMessage());
				if (e is nChannelAlreadyExistsException)
				{
					throw (nChannelAlreadyExistsException) e;
				}
				else if (e is nUnknownRemoteRealmException)
				{
					throw (nUnknownRemoteRealmException) e;
				}
				else if (e is nNameSpaceConflictException)
				{
					// A naming conflict is surfaced as an illegal argument. Any other exception
					// type falls through to nUnexpectedResponseException.
					throw new nIllegalArgumentException(e.Message);
				}
			}
			throw new nUnexpectedResponseException("create(nChannelAttributes[])");
		}
		
		/// <summary>
		/// Deletes one or more nChannels or nQueues from the Nirvana server.<p>
		/// This call is atomic and as such all channels will be deleted and unregistered before responses are sent back to interested clients.
		/// The duration of a delete call could vary between the amount of channels deleted in a session. It is recommended to split this down to no more
		/// than 50 channels per call.</p></summary>
		/// <returns> An array of nDeleteResult's each element containing information about that channel deletion</returns>
		/// <param name="attr">An array of nChannelAttributes defining each channels properties
		/// </param>
		/// <exception cref="nIllegalArgumentException">thrown the attr list is null or empty or if the nChannelAttributes elements are null
		/// </exception>
		/// <exception cref="nBaseClientException">thrown if error occured within Nirvana client API.
		/// </exception>
		/// <exception cref="nUnknownRemoteRealmException">thrown if a remote realm is specifed but does not exist.
		/// </exception>
		public virtual nDeleteResult[] delete(nChannelAttributes[] attr)
		{
			if (attr == null || attr.Length == 0)
			{
				throw new nIllegalArgumentException("Must supply a valid non null or empty array of nChannelAttributes");
			}
			nDeleteChannel[] chParams = new nDeleteChannel[attr.Length];
			int i;
			for (i = 0; i < attr.Length; i++)
			{
				// Unlike create, elements are not null-checked here, so a null element fails with
				// a runtime exception instead of nIllegalArgumentException.
				chParams[i] = new nDeleteChannel(attr[i].myAttributes);
			}
			nEvent req = new nDeleteChannels(chParams);
			
			nEvent answ = writeEvent(req);
			
			if (answ is nDeleteChannels)
			{
				nDeleteChannels queueResponse = (nDeleteChannels) answ;
				fExternalable[] results = queueResponse.getResults();
				nBaseClientException[] exep = queueResponse.getExceptions();
				nDeleteResult[] retval = new nDeleteResult[results.Length];
				for (int n2 = 0; n2 < results.Length; n2++)
				{
					if (results[n2] is nDeleteChannel)
					{
						nDeleteChannel chan = (nDeleteChannel) results[n2];
						// The boolean passed to nDeleteResult is true for channels (mode 100) and
						// false for queues.
						if (chan.getChannelAttributes().getChannelMode() == 100)
						{
							retval[n2] = new nDeleteResult(new nChannelAttributes(chan.getChannelAttributes()), true);
						}
						else
						{
							retval[n2] = new nDeleteResult(new nChannelAttributes(chan.getChannelAttributes()), false);
						}
						lock (channelList) {
						    // The deleted entry is evicted from the local cache while holding the
						    // channelList lock, so later finds go to the server.
						    removeChannelFromCache(retval[n2].getAttributes());
						}
					}
					else
					{
						// A failed deletion reports the caller's attributes at the same index with
						// its exception.
						retval[n2] = new nDeleteResult(attr[n2], exep[n2]);
					}
				}
				return retval;
			}
			else if (answ is nSecurity)
			{
				nSecurity security = (nSecurity) answ;
				throw new nSecurityException(security.getMessage());
			}
			else if (answ is nExceptionEvent)
			{
				nExceptionEvent error = (nExceptionEvent) answ;
				nBaseClientException e = null;
				e = nExceptionFactory.getException(error.getExceptionId(), error.getMessage());
				if (e is nChannelAlreadyExistsException)
				{
					throw (nChannelAlreadyExistsException) e;
				}
				else if (e is nUnknownRemoteRealmException)
				{
					throw (nUnknownRemoteRealmException) e;
				}
				else if (e is nNameSpaceConflictException)
				{
					throw new nIllegalArgumentException(e.Message);
				}
			}
			throw new nUnexpectedResponseException("delete(nChannelAttributes[])");
		}
		
		/// <summary>
		/// <p>Create a new channel on the Nirvana Server using the default initial eid and then returns an nChannel object that can perform operations 
		/// on that channel.</p>
		/// <p>If you require a nChannel with custom initial eid,  use the <code>createChannel(nChannelAttributes attr,long p_initialEID)</code> instead.</p>
		/// </summary>
		/// <returns> A nChannel object that can be used to perform operations on the newly created channel</returns>
		/// <param name="attr">The nChannelAttributes which define the channel properties for the channel to be created.
		/// </param>
		/// <exception cref="nChannelAlreadyExistsException">thrown if a channel with given attributes already
		/// exists in the Nirvana Nexus
		/// </exception>
		/// <exception cref="nIllegalArgumentException">thrown the attr channel is null
		/// </exception>
		/// <exception cref="nBaseClientException">thrown if error occured within Nirvana client API.
		/// </exception>
		/// <exception cref="nUnknownRemoteRealmException">thrown if a remote realm is specifed but does not exist.
		/// </exception>
		public nChannel createChannel(nChannelAttributes attr)
		{
			if (attr == null)
			{
				throw new nIllegalArgumentException("Must supply a valid non null nChannelAttributes");
			}
			return createChannel(attr, 0);
		}
		
		/// <summary>
		/// <p>Create a new channel on the Nirvana Server and then returns an nChannel object that can perform operations on that channel</p>
		/// </summary>
		/// <returns> A nChannel object that can be used to perform operations on the newly created channel</returns>
		/// <param name="attr">The nChannelAttributes which define the channel properties for the channel to be created.
		/// </param>
		/// <param name="p_initialEID">Override the default starting EID on the channel, ordinarly a newly created channel starts at node -1</param>
		/// <exception cref="nChannelAlreadyExistsException">thrown if a channel with given attributes already
		/// exists in the Nirvana Nexus
		/// </exception>
		/// <exception cref="nIllegalArgumentException">thrown the attr channel is null
		/// </exception>
		/// <exception cref="nBaseClientException">thrown if error occured within Nirvana client API.
		/// </exception>
		/// <exception cref="nUnknownRemoteRealmException">thrown if a remote realm is specifed but does not exist.
		/// </exception>
		public nChannel createChannel(nChannelAttributes attr, long p_initialEID)
		{
			if (attr == null)
			{
				throw new nIllegalArgumentException("Must supply a valid non null nChannelAttributes");
			}
			long initialEID = p_initialEID;
			
			if (initialEID < 0)
			{
				throw new nIllegalArgumentException("Must supply an EID greater than -1");
			}
			
			if (initialEID == System.Int64.MaxValue)
			{
				throw new nIllegalArgumentException("Must supply be less than " + (System.Int64.MaxValue));
			}
			// The public EID must be at least 0 and is stored one lower, so the server receives it
			// minus one. For example, 0 becomes -1 and takes the plain nMakeChannel path below,
			// while 5 is sent as 4. The Int64.MaxValue check above keeps the range symmetric with
			// this shift.
			initialEID--;
			nChannelImpl localCI = null;
			
			if (localCI != null)
			{
				throw new nChannelAlreadyExistsException(attr.getName());
			}
			
			// Setting the mode is best effort. Any exception is ignored and the request is still
			// sent with whatever mode attr holds.
			try
			{
				attr.setChannelMode(100);
			}
			catch (Exception)
			{
			}
			
			nEvent req = null;
			// A shifted EID of -1, which comes from a caller value of 0, means no custom start. In
			// that case the request omits the EID and lets the server use its default.
			if (initialEID < 0)
			{
				req = new nMakeChannel(attr.myAttributes);
			}
			else
			{
				req = new nMakeChannel(attr.myAttributes, initialEID);
			}
			nEvent answ = writeEvent(req);
				
			if (answ is nMakeChannel)
			{
				//adds channel to list.
				nMakeChannel result = (nMakeChannel) answ;
				com.lanritro.nirvana.nbase.nChannelAttributes ca = result.getChannelAttributes();
				localCI = new nChannelImpl(ca, this);
				nClientChannelList listItem = new nClientChannelList(localCI);
				listItem.setAttributes(ca);
				try
				{
				    lock (channelList) {
				        int index = channelList.IndexOfKey(ca.getUniqueId());
				        if (index != -1)
				        {
				            channelList.RemoveAt(index);
				        }
				        channelList.Add(ca.getUniqueId(),listItem);
				    }
				}
				catch (Exception)
				{
					
				}
				return new nChannel(localCI);
			}
			else if (answ is nRedirection)
			{
				fLogger.log.report(fLogger.sInformative, "Being redirected");
				nRedirection redirectTo = (nRedirection) answ;
				
				
				// The redirect cache key joins the channel name and the realm name with "@". A
				// channel redirected to the same realm is therefore reused from redirList instead
				// of opening another session.
				string redirKey = attr.getName() + "@" + redirectTo.getRealm().getName();
				if (redirList.ContainsKey(redirKey))
				{
					// A cached redirect returns a new wrapper around the same nChannelImpl. No
					// server round trip is made to the redirected realm.
					return new nChannel(redirList.ElementAt(redirList.IndexOfKey(redirKey)).Value);
				}
				nSession redirectedSession = handleRedirect(redirectTo.getRealm());
				
				// The normalized name from the redirection is stored on the caller's attr object,
				// so the caller sees the changed internal name after the call.
				attr.setInternalName(redirectTo.getNormalizedName());
				nChannel ch = redirectedSession.createChannel(attr, p_initialEID);
				// This check is repeated because the recursive call may already have added the
				// same key. Add would throw on a duplicate key.
				if (!redirList.ContainsKey(redirKey))
				{
					redirList.Add(redirKey, ch.myChannel);
				}
				return ch;
			}
			else if (answ is nSecurity)
			{
				nSecurity security = (nSecurity) answ;
				throw new nSecurityException(security.getMessage());
			}
			else if (answ is nExceptionEvent)
			{
				nExceptionEvent error = (nExceptionEvent) answ;
				nBaseClientException e = null;
				e = nExceptionFactory.getException(error.getExceptionId(), error.getMessage());
				if (e is nChannelAlreadyExistsException)
				{
					throw (nChannelAlreadyExistsException) e;
				}
				else if (e is nUnknownRemoteRealmException)
				{
					throw (nUnknownRemoteRealmException) e;
				}
			}
			throw new nUnexpectedResponseException("createChannel");
		}
		
		
		public nChannel createChannel(nChannelAttributes attr, long p_initialEID, long privMask)
		{
			if (attr == null)
			{
				throw new nIllegalArgumentException("Must supply a valid non null nChannelAttributes");
			}
			long initialEID = p_initialEID;
			
			if (initialEID < 0)
			{
				throw new nIllegalArgumentException("Must supply an EID greater than -1");
			}
			
			if (initialEID == System.Int64.MaxValue)
			{
				throw new nIllegalArgumentException("Must supply be less than " + (System.Int64.MaxValue));
			}
			// The EID is shifted down by one as in the two-argument overload. Unlike that
			// overload, this one always sends the EID, including -1, together with the privilege
			// mask.
			initialEID--;
			nChannelImpl localCI = null;
			
			if (localCI != null)
			{
				throw new nChannelAlreadyExistsException(attr.getName());
			}
			
			try
			{
				attr.setChannelMode(100);
			}
			catch (Exception)
			{
			}
			
			nEvent req = null;
			req = new nMakeChannel(attr.myAttributes, initialEID, privMask);
			nEvent answ = writeEvent(req);
				
			if (answ is nMakeChannel)
			{
				nMakeChannel result = (nMakeChannel) answ;
				com.lanritro.nirvana.nbase.nChannelAttributes ca = result.getChannelAttributes();
				localCI = new nChannelImpl(ca, this);
				nClientChannelList listItem = new nClientChannelList(localCI);
				listItem.setAttributes(ca);
				try
				{
				    lock (channelList) {
				        int index = channelList.IndexOfKey(ca.getUniqueId());
				        if (index != -1)
				        {
				            channelList.RemoveAt(index);
				        }
				        channelList.Add(ca.getUniqueId(),listItem);
				    }
				}
				catch (Exception)
				{
					
				}
				return new nChannel(localCI);
			}
			else if (answ is nRedirection)
			{
				fLogger.log.report(fLogger.sInformative, "Being redirected");
				nRedirection redirectTo = (nRedirection) answ;
				
				
				string redirKey = attr.getName() + "@" + redirectTo.getRealm().getName();
				if (redirList.ContainsKey(redirKey))
				{
					return new nChannel(redirList.ElementAt(redirList.IndexOfKey(redirKey)).Value);
				}
				nSession redirectedSession = handleRedirect(redirectTo.getRealm());
				
				attr.setInternalName(redirectTo.getNormalizedName());
				// The redirected call uses the two-argument overload, so privMask is not forwarded
				// to the other realm. The original p_initialEID is passed rather than the shifted
				// value, so the shift is applied only once there.
				nChannel ch = redirectedSession.createChannel(attr, p_initialEID);
				if (!redirList.ContainsKey(redirKey))
				{
					redirList.Add(redirKey, ch.myChannel);
				}
				return ch;
			}
			else if (answ is nSecurity)
			{
				nSecurity security = (nSecurity) answ;
				throw new nSecurityException(security.getMessage());
			}
			else if (answ is nExceptionEvent)
			{
				nExceptionEvent error = (nExceptionEvent) answ;
				nBaseClientException e = null;
				e = nExceptionFactory.getException(error.getExceptionId(), error.getMessage());
				if (e is nChannelAlreadyExistsException)
				{
					throw (nChannelAlreadyExistsException) e;
				}
				else if (e is nUnknownRemoteRealmException)
				{
					throw (nUnknownRemoteRealmException) e;
				}
			}
			throw new nUnexpectedResponseException("createChannel");
		}
		
		public nQueue createQueue(nChannelAttributes attr, long privMask)
		{
			checkQueueAttributes(attr);
			
			nChannelImpl localCI = null;
			
			// A queue already in the local cache is rejected without contacting the server.
			localCI = getChannelFromCache(attr.myAttributes);
			if (localCI != null)
			{
				throw new nChannelAlreadyExistsException(attr.getName());
			}
			
			try
			{
				attr.setChannelMode(101);
			}
			catch (Exception)
			{
			}
			
			// -1 is passed as the initial EID, which means the server's default start.
			nEvent req = new nMakeChannel(attr.myAttributes, -1, privMask);
			nEvent answ = writeEvent(req);
			
			if (answ is nMakeChannel)
			{
				nMakeChannel result = (nMakeChannel) answ;
				com.lanritro.nirvana.nbase.nChannelAttributes ca = result.getChannelAttributes();
				localCI = new nChannelImpl(ca, this);
				nClientChannelList listItem = new nClientChannelList(localCI);
				listItem.setAttributes(ca);
				try
				{
				    lock (channelList) {
				        int index = channelList.IndexOfKey(ca.getUniqueId());
				        if (index != -1)
				        {
				            channelList.RemoveAt(index);
				        }
				        channelList.Add(ca.getUniqueId(), listItem);
				    }
				}
				catch (Exception)
				{
					
				}
				return new nQueue(localCI);
			}
			else if (answ is nRedirection)
			{
				fLogger.log.report(fLogger.sInformative, "Being redirected");
				nRedirection redirectTo = (nRedirection) answ;
				
				string redirKey = attr.getName() + "@" + redirectTo.getRealm().getName();
				if (redirList.ContainsKey(redirKey))
				{
					return new nQueue(redirList.ElementAt(redirList.IndexOfKey(redirKey)).Value);
				}
				nSession redirectedSession = handleRedirect(redirectTo.getRealm());
				
				attr.setInternalName(redirectTo.getNormalizedName());
				// The redirected call goes to the single-argument createQueue, so privMask is not
				// passed to the other realm.
				nQueue queue = redirectedSession.createQueue(attr);
				if (!redirList.ContainsKey(redirKey))
				{
					redirList.Add(redirKey, queue.myChannel);
				}
				return queue;
			}
			else if (answ is nSecurity)
			{
				nSecurity security = (nSecurity) answ;
				throw new nSecurityException(security.getMessage());
			}
			else if (answ is nExceptionEvent)
			{
				nExceptionEvent error = (nExceptionEvent) answ;
				nBaseClientException e = null;
				e = nExceptionFactory.getException(error.getExceptionId(), error.getMessage());
				if (e is nChannelAlreadyExistsException)
				{
					throw (nChannelAlreadyExistsException) e;
				}
				else if (e is nUnknownRemoteRealmException)
				{
					throw (nUnknownRemoteRealmException) e;
				}
			}
			throw new nUnexpectedResponseException("createChannel");
		}
		
		/// <summary>
		/// Create a new channel on the Nirvana Server and then returns an nQueue object that can perform operations on that channel
		/// </summary>
		/// <returns> A nQueue object that can be used to perform operations on the newly created channel</returns>
		/// <param name="attr">The nChannelAttributes which define the channel properties for the channel to be created.
		/// </param>
		/// <exception cref="nChannelAlreadyExistsException">thrown if a channel with given attributes already
		/// exists in the Nirvana Nexus
		/// </exception>
		/// <exception cref="nIllegalArgumentException">thrown the attr channel is null
		/// </exception>
		/// <exception cref="nBaseClientException">thrown if error occured within Nirvana client API.
		/// </exception>
		/// <exception cref="nUnknownRemoteRealmException">thrown if a remote realm is specifed but does not exist.
		/// </exception>
		public nQueue createQueue(nChannelAttributes attr)
		{
			checkQueueAttributes(attr);
			
			nChannelImpl localCI = null;
			
			if (localCI != null)
			{
				throw new nChannelAlreadyExistsException(attr.getName());
			}
			
			try
			{
				attr.setChannelMode(101);
			}
			catch (Exception)
			{
			}
			
			nEvent req = new nMakeChannel(attr.myAttributes);
			nEvent answ = writeEvent(req);
			
			if (answ is nMakeChannel)
			{
				//adds channel to list.
				nMakeChannel result = (nMakeChannel) answ;
				com.lanritro.nirvana.nbase.nChannelAttributes ca = result.getChannelAttributes();
				localCI = new nChannelImpl(ca, this);
				nClientChannelList listItem = new nClientChannelList(localCI);
				listItem.setAttributes(ca);
				try
				{
				    lock (channelList) {
				        int index = channelList.IndexOfKey(ca.getUniqueId());
				        if (index != -1)
				        {
				            channelList.RemoveAt(index);
				        }
				        channelList.Add(ca.getUniqueId(), listItem);
				    }
				}
				catch (Exception)
				{
					
				}
				return new nQueue(localCI);
			}
			else if (answ is nRedirection)
			{
				fLogger.log.report(fLogger.sInformative, "Being redirected");
				nRedirection redirectTo = (nRedirection) answ;
				
				string redirKey = attr.getName() + "@" + redirectTo.getRealm().getName();
				if (redirList.ContainsKey(redirKey))
				{
					return new nQueue(redirList.ElementAt(redirList.IndexOfKey(redirKey)).Value);
				}
				nSession redirectedSession = handleRedirect(redirectTo.getRealm());
				
				attr.setInternalName(redirectTo.getNormalizedName());
				nQueue queue = redirectedSession.createQueue(attr);
				if (!redirList.ContainsKey(redirKey))
				{
					redirList.Add(redirKey, queue.myChannel);
				}
				return queue;
			}
			else if (answ is nSecurity)
			{
				nSecurity security = (nSecurity) answ;
				throw new nSecurityException(security.getMessage());
			}
			else if (answ is nExceptionEvent)
			{
				nExceptionEvent error = (nExceptionEvent) answ;
				nBaseClientException e = null;
				e = nExceptionFactory.getException(error.getExceptionId(), error.getMessage());
				if (e is nChannelAlreadyExistsException)
				{
					throw (nChannelAlreadyExistsException) e;
				}
				else if (e is nUnknownRemoteRealmException)
				{
					throw (nUnknownRemoteRealmException) e;
				}
			}
			throw new nUnexpectedResponseException("createChannel");
		}
		
		/// <summary>
		/// Adds an nAsyncExceptionListener instance to the list of interested parties for
		/// asynchronous exceptions. The Listener will be added if the Listener instance
		/// is not already in the list of registered Listeners.<p>
		/// 
		/// Once registered the user sees nAsyncExceptions as a different type of exception event.
		/// An nAsyncException can occur due to several reasons on the server side, 
		/// and the reason can be found by looking at the nAsyncException object itself. 
		/// As an example a SearchListener can be removed due to either a Session Destroy event or the 
		/// listeners buffer in the server having its NACK bit set and thus preventing any more events from being sent through.
		/// </summary>  
		/// <param name="listener">an nAsyncExceptionListener instance which will be added to the registered Listeners list
		/// </param>
		/// <exception cref="nIllegalArgumentException">thrown if the listener instance is null or already registered
		/// </exception>
		public void  addAsyncExceptionListener(nAsyncExceptionListener listener)
		{
			if (listener == null)
			{
				throw new nIllegalArgumentException("Must supply a non null nAsyncExceptionListener");
			}
			// Duplicates are detected with IndexOf, so the same listener instance can be
			// registered only once.
			if (myAsyncListeners.IndexOf(listener) != -1)
			{
				throw new nIllegalArgumentException("Listener already registered");
			}
			myAsyncListeners.Add(listener);
		}
		
		/// <summary> 
		/// Removes the given nAsyncExceptionListener instance from the registered list.
		/// </summary>
		/// <param name="listener">an nAsyncExceptionListener instance which will be removed from the registered Listeners list
		/// </param>
		/// <exception cref="nIllegalArgumentException">thrown if the listener instance is null, or the Listener is not registered
		/// </exception>
		public void  removeAsyncExceptionListener(nAsyncExceptionListener listener)
		{
			if (listener == null)
			{
				throw new nIllegalArgumentException("Must supply a non null nAsyncExceptionListener");
			}
			// Removing a listener that is not registered is an error rather than a silent no-op.
			if (myAsyncListeners.IndexOf(listener) == - 1)
			{
				throw new nIllegalArgumentException("Listener not registered");
			}
			myAsyncListeners.Remove(listener);
		}
		
		/// <summary>
		/// Find a channel on the Nirvana Server and then returns an nChannel object that can perform operations on that channel.
		/// If the server redirects the request to another realm, the channel is looked up on that realm.
		/// </summary>
		/// <param name="attr">The nChannelAttributes which define the channel properties of the channel on the server
		/// </param>
		/// <returns> An object which can be used to access a channel securely on the Nirvana server
		/// </returns>
		/// <throws>  nChannelNotFoundException thrown if the channel was not found on the server </throws>
		/// <throws>  nIllegalChannelMode thrown if the channel found is a queue </throws>
		/// <throws>  nBaseClientException thrown if error occured within Nirvana client API. </throws>
		/// <throws>  nUnknownRemoteRealmException thrown if a remote realm is specifed but does not exist.
		/// </throws>
		public nChannel findChannel(nChannelAttributes attr)
		{
			if (attr == null)
			{
				throw new nIllegalArgumentException("Must supply a valid non null nChannelAttributes");
			}
			
			nChannelImpl localCI = null;
			
			// A cache hit answers without a server round trip, but a cached queue is rejected with
			// nIllegalChannelMode.
			localCI = getChannelFromCache(attr.myAttributes);
			
			if (localCI != null)
			{
				if (localCI.getChannelAttributes().getChannelMode() == 100)
				{
					return new nChannel(localCI);
				}
				else
				{
					throw new nIllegalChannelMode("Channel is a queue");
				}
			}
			
			try
			{
				// The find request is always sent as a channel (mode 100). If the server still
				// reports a queue, it is cached and then rejected below.
				attr.setChannelMode(100);
			}
			catch (Exception)
			{
			}
			
			nEvent req = new nUserFind(attr.myAttributes);
			nEvent answ = writeEvent(req);
			
			if (answ is nUserFind)
			{
				//adds channel to list.
				nUserFind result = (nUserFind) answ;
				com.lanritro.nirvana.nbase.nChannelAttributes ca = result.getChannelAttributes();
				localCI = new nChannelImpl(ca, this);
				nClientChannelList listItem = new nClientChannelList(localCI);
				listItem.setAttributes(ca);
				try
				{
				    lock (channelList) {
				        int index = channelList.IndexOfKey(ca.getUniqueId());
				        if (index != -1)
				        {
				            channelList.RemoveAt(index);
				        }
				        // The found queue stays in the cache even though nIllegalChannelMode is
				        // thrown afterwards.
				        channelList.Add(ca.getUniqueId(), listItem);
				    }
				}
				catch (Exception)
				{
					
				}
				
				
				if (ca.getChannelMode() == 100)
				{
					return new nChannel(localCI);
				}
				else
				{
					throw new nIllegalChannelMode("Channel is a queue");
				}
			}
			else if (answ is nRedirection)
			{
				fLogger.log.report(fLogger.sInformative, "Being redirected");
				nRedirection redirectTo = (nRedirection) answ;
				
				string redirKey = attr.getName() + "@" + redirectTo.getRealm().getName();
				if (redirList.ContainsKey(redirKey))
				{
					return new nChannel(redirList.ElementAt(redirList.IndexOfKey(redirKey)).Value);
				}
				nSession redirectedSession = handleRedirect(redirectTo.getRealm());
				
				attr.setInternalName(redirectTo.getNormalizedName());
				// The lookup is repeated on the redirected realm's session using the normalized
				// name.
				nChannel ch = redirectedSession.findChannel(attr);
				if (!redirList.ContainsKey(redirKey))
				{
					redirList.Add(redirKey, ch.myChannel);
				}
				return ch;
			}
			else if (answ is nSecurity)
			{
				nSecurity security = (nSecurity) answ;
				throw new nSecurityException(security.getMessage());
			}
			else if (answ is nExceptionEvent)
			{
				nExceptionEvent error = (nExceptionEvent) answ;
				nBaseClientException e = null;
				e = nExceptionFactory.getException(error.getExceptionId(), error.getMessage());
				if (e is nChannelNotFoundException)
				{
					throw (nChannelNotFoundException) e;
				}
				else if (e is nUnknownRemoteRealmException)
				{
					throw (nUnknownRemoteRealmException) e;
				}
			}
			throw new nUnexpectedResponseException("findChannel");
		}

		/// <summary>
		/// Find a queue on the Nirvana Server and return an nQueue object that can perform operations on it.
		/// If the server redirects the request to another realm, the queue is looked up on that realm.
		/// </summary>
		/// <throws>  nChannelNotFoundException thrown if the queue was not found on the server </throws>
		/// <throws>  nIllegalChannelMode thrown if what was found is a channel </throws>
		public nQueue findQueue(nChannelAttributes attr)
		{
			if (attr == null)
			{
				throw new nIllegalArgumentException("Must supply a valid non null nChannelAttributes");
			}
			nChannelImpl localCI = getChannelFromCache(attr.myAttributes);
			if (localCI == null)
			{
				nEvent answ = writeEvent(new nUserFind(attr.myAttributes));
				if (answ is nUserFind)
				{
					com.lanritro.nirvana.nbase.nChannelAttributes ca = ((nUserFind) answ).getChannelAttributes();
					if (ca.getChannelMode() == 100)
					{
						throw new nIllegalChannelMode("Channel is not a queue");
					}
					return constructQueue(ca);
				}
				else if (answ is nRedirection)
				{
					nRedirection redirectTo = (nRedirection) answ;
					string redirKey = attr.getName() + "@" + redirectTo.getRealm().getName();
					if (!redirList.ContainsKey(redirKey))
					{
						nSession redirectedSession = handleRedirect(redirectTo.getRealm());
						attr.setInternalName(redirectTo.getNormalizedName());
						redirList.Add(redirKey, redirectedSession.findQueue(attr).myChannel);
					}
					localCI = redirList.find(redirKey);
				}
				else if (answ is nSecurity)
				{
					throw new nSecurityException(((nSecurity) answ).getMessage());
				}
				else if (answ is nExceptionEvent)
				{
					nExceptionEvent error = (nExceptionEvent) answ;
					throw nExceptionFactory.getException(error.getExceptionId(), error.getMessage());
				}
				else
				{
					throw new nUnexpectedResponseException("findQueue");
				}
			}
			if (localCI.getChannelAttributes().getChannelMode() == 100)
			{
				throw new nIllegalChannelMode("Channel is not a queue");
			}
			return new nQueue(localCI);
		}

		/// <summary>
		/// The cached channel or queue with the name of the given attributes, or null.
		/// </summary>
		internal nChannelImpl getChannelFromCache(com.lanritro.nirvana.nbase.nChannelAttributes attr)
		{
			lock (channelList)
			{
				foreach (nClientChannelList entry in channelList.Values)
				{
					if (entry.getAttributes().getName() == attr.getName())
					{
						return (nChannelImpl) entry.getBaseStore();
					}
				}
			}
			return null;
		}

		internal void removeChannelFromCache(nChannelAttributes attr)
		{
			lock (channelList)
			{
				channelList.Remove(attr.getUniqueId());
			}
		}

		/// <summary>
		/// This builds an nChannel from attributes already known from the server, without a
		/// request. A cached entry takes precedence, and a cached queue is rejected.
		/// </summary>
		protected internal nChannel constructChannel(com.lanritro.nirvana.nbase.nChannelAttributes ca)
		{
			//gotta check the cache first.
			nChannelImpl localCI = null;
			localCI = getChannelFromCache(ca);
			if (localCI != null)
			{
				if (localCI.getChannelAttributes().getChannelMode() == 100)
				{
					return new nChannel(localCI);
				}
				else
				{
					throw new nIllegalChannelMode("Channel is a queue");
				}
			}
			
			//not in the cache, make a new one.
			localCI = new nChannelImpl(ca, this);
			nClientChannelList listItem = new nClientChannelList(localCI);
			listItem.setAttributes(ca);
			try
			{
			    lock (channelList) {
			        int index = channelList.IndexOfKey(ca.getUniqueId());
			        // Unlike create and find, an existing cache entry is kept here rather than
			        // replaced. This lets a concurrently cached entry win over the new one.
			        if (index == -1)
			        {
			            channelList.Add(ca.getUniqueId(), listItem);
			        }
			    }
			}
			catch (Exception)
			{
				
			}
			
			return new nChannel(localCI);
		}
		
		/// <summary>
		/// This is the queue counterpart of constructChannel. A cached non-queue is rejected, and
		/// an existing cache entry is never overwritten.
		/// </summary>
		protected internal nQueue constructQueue(com.lanritro.nirvana.nbase.nChannelAttributes ca)
		{
			//gotta check the cache first.
			nChannelImpl localCI = null;
			localCI = getChannelFromCache(ca);
			if (localCI != null)
			{
				if (localCI.getChannelAttributes().getChannelMode() == 101)
				{
					return new nQueue(localCI);
				}
				else
				{
					throw new nIllegalChannelMode("Channel is not a queue");
				}
			}
			//not in the cache, make a new one.
			localCI = new nChannelImpl(ca, this);
			nClientChannelList listItem = new nClientChannelList(localCI);
			listItem.setAttributes(ca);
			try
			{
			    lock (channelList) {
			        int index = channelList.IndexOfKey(ca.getUniqueId());
			        if (index == -1)
			        {
			            channelList.Add(ca.getUniqueId(), listItem);
			        }
			    }
			}
			catch (Exception)
			{
				
			}
			
			return new nQueue(localCI);
		}
	}
}
