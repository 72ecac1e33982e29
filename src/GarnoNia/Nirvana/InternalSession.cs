/*
 * Wraps one client session from the com.lanritro.nirvana.client library behind several narrow
 * interfaces. Settings, Topics, Queues and DataGroups all return this same object. Configuration
 * setters for URLs, credentials, retry, cluster behaviour and data stream flags work only before
 * Initialize, which builds the underlying nSession from them. After that, the factory methods for
 * producers, consumers, batches and data groups require a session that is initialized and not
 * disposed. The object also registers itself as the library's reconnect handler, async exception
 * listener, data stream listener and data group listener, and turns those callbacks into .NET
 * events.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Security;
using System.Linq;
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
    /// <summary>
    /// One instance implements every interface; the gate lock guards configuration fields and the
    /// move from uninitialized to initialized. Dispose closes the session at most once.
    /// </summary>
    class InternalSession : ISession, ISessionAttributes, ITopicSession, IQueueSession, IOperationFixture, IDataGroupSession, nReconnectHandler, nDataStreamListener, nAsyncExceptionListener, nDataGroupListener
    {
        /// <summary>
        /// Set only by Dispose and never cleared; CheckNotDisposed turns it into
        /// ObjectDisposedException.
        /// </summary>
        bool disposed;
        /// <summary>
        /// Read only inside Initialize, so changing it afterwards could have no effect; the setter
        /// rejects changes once a session exists.
        /// </summary>
        bool dataStreamEnabled;
        bool dataStreamAdminEnabled;
        /// <summary>
        /// Holds the validated sequence itself, not a copy, so it is enumerated again by ToArray in
        /// Initialize.
        /// </summary>
        IEnumerable<string> urls;
        long initialConnectionRetry;
        /// <summary>
        /// Stays null until Credentials is assigned or a Username or Password setter creates an
        /// empty NetworkCredential; it is passed as is to nSessionFactory.create.
        /// </summary>
        NetworkCredential creds;
        bool disconnectIfClusterFails;
        /// <summary>
        /// Counts tryAgain callbacks since the last successful reconnection, so
        /// ConnectionStatusChanged can report which attempt is pending.
        /// </summary>
        int reconnectionCount;
        /// <summary>
        /// Null means not yet initialized; CheckNotInitialized and CheckIsInitialized both test
        /// this field, and Initialize sets it only after every setup step succeeds.
        /// </summary>
        internal nSession session;
        /// <summary>
        /// The data stream returned by session.init in Initialize; StreamId reads its Name.
        /// </summary>
        internal nDataStream stream;
        readonly Object gate = new Object();

        /// <summary>
        /// Private backing event, reachable only through the explicit
        /// IDataGroupSession.MessageReceived accessors; OnMessageReceived raises it.
        /// </summary>
        event EventHandler<MessageEventArgs> MessageReceived;
        public event EventHandler<AsyncExceptionEventArgs> AsynchronousExceptionRaised;
        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;
        public event EventHandler<EventArgs> Disposed;

        public IDataGroupSession DataGroups
        {
            get { return this; }
        }

        /// <summary>
        /// Changes are rejected once Initialize has stored a session, because Initialize reads the
        /// flag only once, when it decides which data stream listener to pass.
        /// </summary>
        bool DataStreamEnable
        {
            get
            {
                lock (gate)
                    return dataStreamEnabled;
            }
            set
            {
                lock (gate)
                {
                    CheckNotDisposed();
                    CheckNotInitialized();

                    dataStreamEnabled = value;
                }
            }
        }

        /// <summary>
        /// Decides whether Initialize registers this object as the data group listener, which is
        /// the only path to the DataGroup and Stream events.
        /// </summary>
        bool DataStreamAdminEnable
        {
            get
            {
                lock (gate)
                    return dataStreamAdminEnabled;
            }
            set
            {
                lock (gate)
                {
                    CheckNotDisposed();
                    CheckNotInitialized();

                    dataStreamAdminEnabled = value;
                }
            }
        }

        /// <summary>
        /// Needs an initialized session and reads the subject from it without taking the gate lock.
        /// </summary>
        public string Subject
        {
            get
            {
                CheckIsInitialized();
                return session.getSubjectObject().ToString();
            }
        }

        /// <summary>
        /// Does not check initialization; before Initialize the Batch receives a null session.
        /// </summary>
        public IBatch CreateBatch()
        {
            return new Batch(this.session);
        }

        public ISessionAttributes Settings
        {
            get { return this; }
        }

        public ITopicSession Topics
        {
            get { return this; }
        }

        public IQueueSession Queues
        {
            get { return this; }
        }

        /// <summary>
        /// Wraps the single URL in a one-element array and runs the same validation as the sequence
        /// constructor.
        /// </summary>
        public InternalSession(string url)
            : this(new[] { url })
        {
        }

        /// <summary>
        /// Validates before storing, so a null, empty or unparseable sequence leaves no object
        /// behind.
        /// </summary>
        public InternalSession(IEnumerable<string> urls)
        {
            ValidateUrls(urls, "urls");

            this.urls = urls;
        }
        
        /// <summary>
        /// Takes only InitialConnectionRetry and Urls from the supplied attributes; credentials,
        /// cluster and data stream settings keep their defaults and must be set through Settings
        /// afterwards.
        /// </summary>
        public InternalSession(ISessionAttributes attributes)
        {
            initialConnectionRetry = attributes.InitialConnectionRetry;

            ValidateUrls(attributes.Urls, "Urls");

            urls = attributes.Urls;
        }

        /// <summary>
        /// Resolves the name as a channel first; if the library throws nIllegalChannelMode for it,
        /// the same attributes are looked up as a queue instead. Any other failure propagates.
        /// </summary>
        public IProducer CreateProducer(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            lock (gate)
            {
                CheckIsInitialized();

                var attributes = new nChannelAttributes(name);

                try
                {
                    var channel = session.findChannel(attributes);
                    return new ChannelProducer(channel);
                }
                catch (nIllegalChannelMode)
                {
                    var queue = session.findQueue(attributes);
                    return new QueueProducer(queue);
                }
            }
        }

        /// <summary>
        /// Resolves all names with one session.find call and orders the results to match the input.
        /// For example, names ["b", "a"] give the producer for "b" first. If any lookup failed,
        /// every failure is gathered into one CreateProducersException and no producers are
        /// returned.
        /// </summary>
        public IEnumerable<IProducer> CreateProducers(IEnumerable<string> names)
        {
            if (names == null)
                throw new ArgumentNullException("names");

            lock (gate)
            {
                CheckIsInitialized();

                var attributes = names.Select(x => new nChannelAttributes(x)).ToArray();

                // FindIndex matches on name, so if a name is given twice both results sort to its
                // first position.
                var results = session.find(attributes)
                    .OrderBy(c => Array.FindIndex(attributes, a => a.getName() == c.getAttributes().getName()));

                var exceptions = results
                    .Where(c => !c.wasSuccessful())
                    .Select(c => new CreateProducerException(c.getAttributes().getName(), c.getException()))
                    .ToArray();

                if (exceptions.Any())
                    throw new CreateProducersException(exceptions);

                // Each successful result is wrapped according to its own kind, so channels and
                // queues can be mixed in one call.
                var producers = results
                    .Select(c => (
                        c.isChannel()
                        ? (IProducer)new ChannelProducer(c.getChannel())
                        : new QueueProducer(c.getQueue())
                    ))
                    .ToArray();

                return producers;
            }
        }

        /// <summary>
        /// A null or empty name selects the session's default data group, and the producer is given
        /// an empty name. Other names must match exactly one group: no match throws here, and
        /// duplicates make SingleOrDefault throw.
        /// </summary>
        IProducer IDataGroupSession.CreateProducer(string name)
        {
            lock (gate)
            {
                CheckIsInitialized();

                if (string.IsNullOrEmpty(name))
                {
                    var defaultGroup = session.getDefaultDataGroup();
                    return new DataGroupProducer("", this, new DataGroup(defaultGroup));
                }

                var found = session.getDataGroups().Where(x => x.Name == name).SingleOrDefault();
                if (found == null)
                    throw new InvalidOperationException("could not find a data group named: " + name);

                return new DataGroupProducer(name, this, new DataGroup(found));
            }
        }

        /// <summary>
        /// Builds the session from the stored settings, with this object as reconnect handler. It
        /// registers as async exception listener before init and passes itself as data stream
        /// listener only if Enable was set. On any failure the half-built session is closed and the
        /// exception rethrown, while the field stays null, so Initialize can be called again.
        /// </summary>
        public void Initialize()
        {
            lock (gate)
            {
                CheckNotDisposed();
                CheckNotInitialized();

                var sessionAttr = new nSessionAttributes(this.urls.ToArray(), initialConnectionRetry);
                // This local deliberately shadows the field, so the field is not published until
                // every step has succeeded.
                var session = nSessionFactory.create(sessionAttr, this, this.creds);
                try
                {
                    session.addAsyncExceptionListener(this);
                    this.stream = session.init(disconnectIfClusterFails, dataStreamEnabled ? (nDataStreamListener)this : null);
                    if (dataStreamAdminEnabled)
                    {
                        session.getDataGroups(this);
                    }
                }
                catch
                {
                    session.close();
                    throw;
                }

                this.session = session;
            }

            // Raised outside the lock with zero attempts; the handler's Reconnect answer is
            // ignored here.
            OnConnectionStatusChanged(true, 0);
        }

        /// <summary>
        /// A second call returns at once. The session is closed only if Initialize succeeded, and
        /// Disposed handlers run while the gate lock is still held.
        /// </summary>
        public void Dispose()
        {
            lock (gate)
            {
                if (disposed)
                    return;

                if (session != null)
                    session.close();

                disposed = true;
                OnDisposed();
            }
        }


        protected virtual void OnDisposed()
        {
            var handler = Disposed;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Returns the Reconnect value left in the shared event args after all handlers have run,
        /// so with several subscribers the last one to write it wins. With no subscriber it returns
        /// true, which makes tryAgain keep retrying by default.
        /// </summary>
        protected virtual bool OnConnectionStatusChanged(bool isConnected, int reconnectionAttempts)
        {
            var handler = ConnectionStatusChanged;
            if (handler != null)
            {
                var connectionStatusEventArgs = new ConnectionStatusEventArgs(isConnected, reconnectionAttempts);
                handler(this, connectionStatusEventArgs);
                return connectionStatusEventArgs.Reconnect; 
            }
            return true;
        }

        /// <summary>
        /// The Message wrapper is built even when nobody is subscribed; the delta flag comes from
        /// the event's own attributes.
        /// </summary>
        protected virtual void OnMessageReceived(nConsumeEvent evt)
        {
            var msg = new Message(evt);
            var handler = MessageReceived;
            if (handler != null)
            {
                handler(this, new MessageArrivedEventArgs(msg, evt.getAttributes().isDelta()));
            }
        }

        /// <summary>
        /// Rejects null with ArgumentNullException and an empty sequence with ArgumentException. It
        /// then builds and discards an nSessionAttributes, so any exception that constructor raises
        /// for the URLs appears at configuration time rather than in Initialize. The sequence may
        /// be enumerated up to three times.
        /// </summary>
        static void ValidateUrls(IEnumerable<string> urls, string paramName)
        {
            if (urls == null)
                throw new ArgumentNullException(paramName);

            if (!urls.Any())
                throw new ArgumentException("Zero elements in IEnumerable<string>", paramName);

            new nSessionAttributes(urls.ToArray());
        }

        void CheckNotDisposed()
        {
            if (this.disposed)
                throw new ObjectDisposedException(this.GetType().Name);
        }

        void CheckNotInitialized()
        {
            if (session != null)
                throw new NirvanaSessionAlreadyInitializedException();
        }

        void CheckIsInitialized()
        {
            CheckNotDisposed();

            if (this.session == null)
                throw new InvalidOperationException("session has not been initialized");
        }

        /// <summary>
        /// Creates an empty credential only when none exists, so Username and Password can each be
        /// set first without losing the other.
        /// </summary>
        void CheckCredsNotInitialized()
        {
            if (this.creds == null)
                this.creds = new NetworkCredential();
        }

        /// <summary>
        /// Shared and Serial map directly; any other value, including one not declared in
        /// DurableType, becomes Named.
        /// </summary>
        nDurableAttributes.nDurableType convertDurableType(DurableType durableType)
        {
            if (durableType == DurableType.Shared)
                return nDurableAttributes.nDurableType.Shared;

            if (durableType == DurableType.Serial)
                return nDurableAttributes.nDurableType.Serial;

            return nDurableAttributes.nDurableType.Named;
        }


        #region IDataGroupSession Members

        /// <summary>
        /// Explicit accessors forward to the private MessageReceived event that OnMessageReceived
        /// raises for data stream messages.
        /// </summary>
        event EventHandler<MessageEventArgs> IDataGroupSession.MessageReceived
        {
            add { this.MessageReceived += value; }
            remove { this.MessageReceived -= value; }
        }

        bool ISessionAttributes.DisconnectIfClusterFails
        {
            get
            {
                lock (gate)
                    return disconnectIfClusterFails;
            }
            set
            {
                lock (gate)
                {
                    CheckNotDisposed();
                    CheckNotInitialized();
                    disconnectIfClusterFails = value;
                }
            }
        }

        long ISessionAttributes.InitialConnectionRetry
        {
            get
            {
                lock (gate)
                    return this.initialConnectionRetry;
            }
            set
            {
                lock (gate)
                {
                    CheckNotDisposed();
                    CheckNotInitialized();
                    this.initialConnectionRetry = value;
                }
            }
        }

        IEnumerable<string> ISessionAttributes.Urls
        {
            get
            {
                lock (gate)
                    return this.urls;
            }
            // Validates the new sequence before replacing the stored one, so a rejected value
            // leaves the previous URLs in place.
            set
            {
                lock (gate)
                {
                    CheckNotDisposed();
                    CheckNotInitialized();

                    ValidateUrls(value, "value");

                    this.urls = value;
                }
            }
        }

        string ISessionAttributes.Username
        {
            get
            {
                lock (gate)
                    return this.creds.UserName;
            }
            set
            {
                lock (gate)
                {
                    CheckNotDisposed();
                    CheckNotInitialized();
                    CheckCredsNotInitialized();
                    this.creds.UserName = value;
                }
            }
        }

        SecureString ISessionAttributes.Password
        {
            get
            {
                lock (gate)
                    return this.creds.SecurePassword;
            }
            set
            {
                lock (gate)
                {
                    CheckNotDisposed();
                    CheckNotInitialized();
                    CheckCredsNotInitialized();
                    this.creds.SecurePassword = value;
                }
            }
        }

        NetworkCredential ISessionAttributes.Credentials
        {
            get
            {
                lock (gate)
                    return this.creds;
            }
            // Replaces the whole credential object, so a Username or Password set earlier is lost
            // unless the new object carries it.
            set
            {
                lock (gate)
                {
                    CheckNotDisposed();
                    CheckNotInitialized();
                    this.creds = value;
                }
            }
        }

        /// <summary>
        /// Unlike CreateProducer this takes no lock; it checks the name and initialization, then
        /// leaves the subscription work to QueueConsumer.
        /// </summary>
        IConsumer IQueueSession.CreateConsumer(string name, string filter)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            CheckIsInitialized();

            return new QueueConsumer(this, name, filter, false);
        }

        ITransactionalConsumer IQueueSession.CreateTransactionalConsumer(string name,
                                                                         string filter,
                                                                         int windowSize)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            CheckIsInitialized();
            return new TransactionalQueueConsumer(this, name, filter, windowSize, false);
        }

        /// <summary>
        /// A null or empty array gives a batch over the session with no queue names; this path does
        /// not check initialization.
        /// </summary>
        IBatch IQueueSession.CreateBatch(string[] queues)
        {
            return (queues != null && queues.Length > 0)
                ? new Batch(session, queues)
                : new Batch(session);
        }

        IConsumer ITopicSession.CreateConsumer(string name,
                                               string filter,
                                               long eventId,
                                               bool subscribeToPurge)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            CheckIsInitialized();

            return new BasicChannelConsumer(this,
                                            name,
                                            filter,
                                            eventId,
                                            subscribeToPurge);
        }

        /// <summary>
        /// Both the channel name and the durable's unique name are required. The DurableType is
        /// passed on as is and converted later through GetDurable.
        /// </summary>
        ITransactionalConsumer ITopicSession.CreateDurableConsumer(string name,
                                                                   string unique,
                                                                   DurableType durableType,
                                                                   string filter,
                                                                   bool subscribeToPurge)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            if (string.IsNullOrEmpty(unique))
                throw new ArgumentNullException("unique");

            CheckIsInitialized();

            return new DurableTopicConsumer(this,
                                            name,
                                            unique,
                                            durableType,
                                            filter,
                                            subscribeToPurge);
        }

        ITransactionalConsumer ITopicSession.CreateTransactionalConsumer(string name,
                                                                         string unique,
                                                                         string filter,
                                                                         bool subscribeToPurge)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            if (string.IsNullOrEmpty(unique))
                throw new ArgumentNullException("unique");

            CheckIsInitialized();

            return new TxNamedObjectChannelConsumer(this,
                                                    name,
                                                    unique,
                                                    filter,
                                                    subscribeToPurge);
        }

        /// <summary>
        /// Looks up the topic as a channel, asks the channel for a registered event keyed by
        /// uniqueId, and tags the wrapper with a Topic destination of the same name.
        /// </summary>
        IRegisteredEvent ITopicSession.CreateRegisteredEvent(string topicName,
                                                             string uniqueId,
                                                             bool isTransactional)
        {
            if (string.IsNullOrEmpty(topicName))
                throw new ArgumentNullException("topicName");

            if (string.IsNullOrEmpty(uniqueId))
                throw new ArgumentNullException("uniqueId");

            CheckIsInitialized();

            var attributes = new nChannelAttributes(topicName);

            var channel = this.session.findChannel(attributes);
            var evt = channel.createRegisteredEvent(uniqueId, isTransactional);
            return new RegisteredEvent(evt,
                                       new Destination(topicName,
                                                       DestinationType.Topic));
        }

        /// <summary>
        /// The batched subscription receives the raw session, so it must be created after
        /// Initialize.
        /// </summary>
        IBatchedSubscription ITopicSession.CreateSubscriptionBatch()
        {
            CheckIsInitialized();

            return new BatchedTopicSubscription(this.session);
        }

        IBatch ITopicSession.CreateBatch(string[] topics)
        {
            return (topics != null && topics.Length > 0)
                ? new Batch(session, topics)
                : new Batch(session);
        }

        void nDataStreamListener.onMessage(nConsumeEvent evt)
        {
            OnMessageReceived(evt);
        }

        /// <summary>
        /// With no subscriber the library exception is rethrown on the library's callback thread.
        /// Otherwise it is handed to subscribers inside AsyncExceptionEventArgs and not rethrown.
        /// </summary>
        void nAsyncExceptionListener.handleException(nBaseClientException ex)
        {
            if (AsynchronousExceptionRaised == null)
            {
                throw ex;
            }
            AsynchronousExceptionRaised(this, new AsyncExceptionEventArgs(ex));
        }

        /// <summary>
        /// Left empty; loss of connection is reported through tryAgain, which raises
        /// ConnectionStatusChanged with isConnected false.
        /// </summary>
        void nReconnectHandler.disconnected(nSession anSession)
        {
        }

        /// <summary>
        /// Resets the attempt counter, so the next outage starts again at zero, then reports the
        /// connection as restored.
        /// </summary>
        void nReconnectHandler.reconnected(nSession anSession)
        {
            reconnectionCount = 0;
            OnConnectionStatusChanged(true, 0);
        }

        /// <summary>
        /// Reports the attempt number before incrementing: the first call after an outage reports
        /// 0, the next 1, and so on. Only the increment is locked; the event runs outside the lock,
        /// and its Reconnect answer tells the library whether to keep trying.
        /// </summary>
        bool nReconnectHandler.tryAgain(nSession anSession)
        {
            int attempt;
            lock (gate)
            {
                attempt = reconnectionCount++;    
            }
            return OnConnectionStatusChanged(false, attempt);
        }


        /// <summary>
        /// These callbacks arrive only if EnableAdmin was set before Initialize. Each one wraps the
        /// library objects in fresh DataGroup or DataStream instances, and only when the matching
        /// event has subscribers.
        /// </summary>
        void nDataGroupListener.addedStream(nDataGroup group, nDataStream stream, int count)
        {
            var handler = this.StreamAdded;
            if (handler != null)
            {
                var streamAddedEventArgs =
                    new StreamAddedEventArgs(new DataGroup(group),
                                             new DataStream(stream, this.session),
                                             count);

                handler(this, streamAddedEventArgs);
            }
        }

        void nDataGroupListener.deletedStream(nDataGroup group, nDataStream stream, int count, bool serverRemoved)
        {
            var handler = this.StreamRemoved;
            if (handler != null)
            {
                var streamRemovedEventArgs = new StreamRemovedEventArgs(new DataGroup(group),
                                                                        new DataStream(stream, this.session),
                                                                        count,
                                                                        serverRemoved);
                handler(this, streamRemovedEventArgs);
            }
        }

        void nDataGroupListener.createdGroup(nDataGroup group)
        {
            var handler = this.DataGroupCreated;
            if (handler != null)
            {
                var addedGroupEventArgs = new DataGroupCreatedEventArgs(new DataGroup(group));
                handler(this, addedGroupEventArgs);
            }
        }

        void nDataGroupListener.deletedGroup(nDataGroup group)
        {
            var handler = this.DataGroupDeleted;
            if (handler != null)
            {
                var deletedGrouEventArgs = new DataGroupDeletedEventArgs(new DataGroup(group));
                handler(this, deletedGrouEventArgs);
            }
        }

        /// <summary>
        /// The event args take the child group first and the parent group "to" second; the count
        /// argument is not passed on.
        /// </summary>
        void nDataGroupListener.addedGroup(nDataGroup to, nDataGroup group, int count)
        {
            var handler = this.DataGroupAdded;
            if (handler != null)
            {
                var addedGroupEventArgs = new DataGroupAddedEventArgs(new DataGroup(group), new DataGroup(to));
                handler(this, addedGroupEventArgs);
            }
        }

        /// <summary>
        /// As with addedGroup, the removed child comes first and the parent "from" second, and the
        /// count is dropped.
        /// </summary>
        void nDataGroupListener.removedGroup(nDataGroup from, nDataGroup group, int count)
        {
            var handler = this.DataGroupRemoved;
            if (handler != null)
            {
                var removeGroupEventArgs = new DataGroupRemovedEventArgs(new DataGroup(group), new DataGroup(from));
                handler(this, removeGroupEventArgs);
            }
        }

        /// <summary>
        /// Returns the raw library channel rather than a wrapper; a name that is not a channel
        /// fails inside findChannel.
        /// </summary>
        public nChannel GetChannel(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            CheckIsInitialized();

            var attributes = new nChannelAttributes(name);
            return this.session.findChannel(attributes);
        }

        public nQueue GetQueue(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            CheckIsInitialized();

            var attributes = new nChannelAttributes(name);
            return this.session.findQueue(attributes);
        }

        /// <summary>
        /// Acts as get-or-create: it first tries to add a durable whose clustered flag matches the
        /// channel's cluster-wide setting. If the name is already bound, the existing durable is
        /// fetched by name instead, and any other exception propagates.
        /// </summary>
        public nDurable GetDurable(nChannel channel, string name,
                                   DurableType durableType)
        {
            if (channel == null)
                throw new ArgumentNullException("channel");

            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            CheckIsInitialized();

            try
            {
                var durableAttrs = new nDurableAttributes(this.convertDurableType(durableType), name);
                durableAttrs.setClustered(channel.getChannelAttributes().isClusterWide());
                return channel.getDurableManager().add(durableAttrs);
            }
            catch (nNameAlreadyBoundException)
            {
            }

            return channel.getDurableManager().get(name);
        }


        /// <summary>
        /// Writes a raw library event straight to the given data group, after checking both
        /// arguments and initialization.
        /// </summary>
        public void Send(nConsumeEvent evt, nDataGroup dataGroup)
        {
            if (evt == null)
                throw new ArgumentNullException("evt");

            if (dataGroup == null)
                throw new ArgumentNullException("dataGroup");

            CheckIsInitialized();

            session.writeDataGroup(evt, dataGroup);
        }

        /// <summary>
        /// Each read builds a new RootDataGroup wrapper around the session's default data group.
        /// </summary>
        IDataGroup IDataGroupSession.Root
        {
            get
            {
                CheckIsInitialized();
                var root = session.getDefaultDataGroup();
                return new RootDataGroup(root);
            }
        }

        string IDataGroupSession.StreamId
        {
            get
            {
                CheckIsInitialized();
                return this.stream.Name;
            }
        }

        /// <summary>
        /// Delegates to DataStreamEnable, which locks and refuses changes once Initialize has run.
        /// </summary>
        bool IDataGroupSession.Enable
        {
            get { return this.DataStreamEnable; }
            set { this.DataStreamEnable = value; }
        }

        bool IDataGroupSession.EnableAdmin
        {
            get { return this.DataStreamAdminEnable; }
            set { this.DataStreamAdminEnable = value; }
        }

        public event EventHandler<DataGroupCreatedEventArgs> DataGroupCreated;
        public event EventHandler<DataGroupDeletedEventArgs> DataGroupDeleted;
        public event EventHandler<DataGroupAddedEventArgs> DataGroupAdded;
        public event EventHandler<DataGroupRemovedEventArgs> DataGroupRemoved;
        public event EventHandler<DataGroupStreamEventArgs> StreamAdded;
        public event EventHandler<DataGroupStreamEventArgs> StreamRemoved;

        /// <summary>
        /// A null or empty array gives a DataGroupBatch over the session with no group names;
        /// unlike the topic and queue batches, this one requires initialization.
        /// </summary>
        IDataGroupBatch IDataGroupSession.CreateBatch(string[] groups)
        {
            CheckIsInitialized();
            return groups != null && groups.Length > 0
                       ? new DataGroupBatch(session, groups)
                       : new DataGroupBatch(session);
        }

        IBatch IDataGroupSession.CreateStreamBatch(string[] streams)
        {
            CheckIsInitialized();
            return (streams != null && streams.Length > 0)
                       ? new DataStreamBatch(session, streams)
                       : new DataStreamBatch(session);
        }

        /// <summary>
        /// Creation is delegated to the nSessionEx helper, which receives the raw session.
        /// </summary>
        IDataGroup IDataGroupSession.CreateDataGroup(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            CheckIsInitialized();

            return nSessionEx.CreateDataGroup(session, name);
        }

        IDataGroup IDataGroupSession.CreateDataGroup(string name, ConflationBehaviour behaviour, TimeSpan interval)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            CheckIsInitialized();

            return nSessionEx.CreateDataGroup(session, name, behaviour, interval);
        }

        /// <summary>
        /// Passes the name straight to the library; what happens with an unknown name is left to
        /// session.deleteDataGroup.
        /// </summary>
        public void DeleteDataGroup(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            CheckIsInitialized();
            session.deleteDataGroup(name);
        }

        /// <summary>
        /// A missing name throws KeyNotFoundException here, whereas
        /// IDataGroupSession.CreateProducer throws InvalidOperationException. Duplicate names make
        /// SingleOrDefault throw in both places.
        /// </summary>
        public IDataGroup GetDataGroup(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            CheckIsInitialized();
            var found = session.getDataGroups().Where(x => x.Name == name).SingleOrDefault();
            if (null == found)
                throw new KeyNotFoundException("Couldn't find DataGroup with name: " + name);

            return new DataGroup(found);
        }

        #endregion
    }
}
