/*
 * Defines immutable event-argument types for asynchronous errors, connection changes, data group
 * changes and message delivery. Each data group argument derives from DataGroupEventArgs and
 * exposes an abstract Type, so one handler can switch on the kind instead of testing the runtime
 * class. Relationship arguments add the parent group, and stream arguments add the stream and a
 * count. Message arguments derive from MessageEventArgs, whose Message property throws
 * NotSupportedException for kinds that carry no message, so callers should check Type first.
 */
using System;

namespace GarnoNia.Nirvana
{
    public class AsyncExceptionEventArgs : EventArgs
    {
        private readonly Exception _error;

        public Exception Error => _error;

        public AsyncExceptionEventArgs(Exception error)
        {
            _error = error;
        }
    }

    /// <summary>
    /// Reports a connection state together with a reconnection attempt count, both supplied by
    /// whoever raises the event.
    /// </summary>
    public class ConnectionStatusEventArgs : EventArgs
    {
        private readonly bool _isConnected;
        private readonly int _reonnectionAttempts;

        public bool IsConnected => _isConnected;

        public int ReconnectAttempts => _reonnectionAttempts;

        /// <summary>
        /// The only mutable member. The constructor sets it to true, so it reads true unless a
        /// handler sets it false.
        /// </summary>
        public bool Reconnect { get; set; }

        public ConnectionStatusEventArgs(bool isConnected, int reconnectionAttempts)
        {
            _isConnected = isConnected;
            _reonnectionAttempts = reconnectionAttempts;

            Reconnect = true;
        }
    }

    public abstract class DataGroupEventArgs : EventArgs
    {
        private readonly IDataGroup _publicGroup;

        /// <summary>
        /// Each concrete subclass returns a fixed constant, e.g. DataGroupCreatedEventArgs always
        /// yields Created, so Type and the runtime class always agree.
        /// </summary>
        public abstract DataGroupEventType Type { get; }
        public IDataGroup Group => _publicGroup;

        protected DataGroupEventArgs(IDataGroup group)
        {
            _publicGroup = group;
        }
    }

    /// <summary>
    /// Base for events that link a group to a parent: the group it was added to or removed from.
    /// </summary>
    public abstract class DataGroupRelationshipChangedEventArgs : DataGroupEventArgs
    {
        private readonly IDataGroup parent;

        public IDataGroup Parent => parent;

        protected DataGroupRelationshipChangedEventArgs(IDataGroup group, IDataGroup parent) : base(group)
        {
            this.parent = parent;
        }
    }

    public class DataGroupAddedEventArgs : DataGroupRelationshipChangedEventArgs
    {
        public DataGroupAddedEventArgs(IDataGroup group, IDataGroup parent) : base(group, parent)
        {
        }

        public override DataGroupEventType Type { get { return DataGroupEventType.AddedToGroup; } }
    }

    public class DataGroupCreatedEventArgs : DataGroupEventArgs
    {
        public DataGroupCreatedEventArgs(IDataGroup group) : base(group)
        {
        }

        public override DataGroupEventType Type { get { return DataGroupEventType.Created; } }
    }

    public class DataGroupDeletedEventArgs : DataGroupEventArgs
    {
        public DataGroupDeletedEventArgs(IDataGroup group) : base(group)
        {
        }

        public override DataGroupEventType Type { get { return DataGroupEventType.Deleted; } }
    }

    public class DataGroupRemovedEventArgs : DataGroupRelationshipChangedEventArgs
    {
        public DataGroupRemovedEventArgs(IDataGroup group, IDataGroup parent) : base(group, parent)
        {
        }

        public override DataGroupEventType Type { get { return DataGroupEventType.RemovedFromGroup; } }
    }

    public abstract class DataGroupStreamEventArgs : DataGroupEventArgs
    {
        private readonly IDataStream stream;
        /// <summary>
        /// StreamCount is stored as the creator passes it and is not derived from the group here.
        /// </summary>
        private readonly int count;

        public int StreamCount => count;

        public IDataStream Stream => stream;

        /// <summary>
        /// Because this constructor is internal, only code in this assembly can build stream
        /// events, through StreamAddedEventArgs and StreamRemovedEventArgs.
        /// </summary>
        internal DataGroupStreamEventArgs(IDataGroup group, IDataStream stream, int count) : base(group)
        {
            this.stream = stream;
            this.count = count;
        }
    }

    public abstract class MessageEventArgs : EventArgs
    {
        protected MessageEventArgs()
        {

        }

        public abstract IMessage Message { get; }
        public abstract MessageEventArgsType Type { get; }
    }

    public class DestinationDeletedEventArgs : MessageEventArgs
    {
        /// <summary>
        /// A destination deletion carries no message, so reading Message throws; check Type before
        /// reading it.
        /// </summary>
        public override IMessage Message => throw new NotSupportedException();
        public override MessageEventArgsType Type => MessageEventArgsType.DestinationDeleted;
    }

    public class GivenPriorityEventArgs : MessageEventArgs
    {
        public override IMessage Message => throw new NotSupportedException();
        public override MessageEventArgsType Type => MessageEventArgsType.GivenPriority;
    }

    public class MessageArrivedEventArgs : MessageEventArgs
    {
        private readonly IMessage _message;
        private readonly bool _isDelta;

        public override IMessage Message => _message;

        /// <summary>
        /// Full messages and delta deliveries share this class, and isDelta alone picks the Type,
        /// e.g. isDelta true gives DeltaDelivery.
        /// </summary>
        public override MessageEventArgsType Type => _isDelta ? MessageEventArgsType.DeltaDelivery : MessageEventArgsType.Message;

        public MessageArrivedEventArgs(IMessage message, bool isDelta)
        {
            _message = message;
            _isDelta = isDelta;
        }
    }

    /// <summary>
    /// Describes a purge by an id range and a filter string; as with the other non-message kinds,
    /// Message throws.
    /// </summary>
    public class PurgeEventArgs : MessageEventArgs
    {
        private readonly long _startId;
        private readonly long _endId;
        private readonly string _filter;

        public string Filter => _filter;


        public long EndId => _endId;


        public long StartId => _startId;

        public override IMessage Message => throw new NotSupportedException();
        public override MessageEventArgsType Type => MessageEventArgsType.Purge;

        public PurgeEventArgs(long startId, long endId, string filter)
        {
            _startId = startId;
            _endId = endId;
            _filter = filter;
        }
    }

    public class StreamAddedEventArgs : DataGroupStreamEventArgs
    {
        public StreamAddedEventArgs(IDataGroup group, IDataStream stream, int count) : base(group, stream, count)
        {
        }

        public override DataGroupEventType Type => DataGroupEventType.StreamAdded;
    }

    public class StreamRemovedEventArgs : DataGroupStreamEventArgs
    {
        /// <summary>
        /// Stored exactly as passed; it is the only member this class adds beyond the group, stream
        /// and count.
        /// </summary>
        private readonly bool _serverRemoved;

        public bool ServerRemoved => _serverRemoved;

        public StreamRemovedEventArgs(IDataGroup group, IDataStream stream, int count, bool serverRemoved) : base(group, stream, count)
        {
            _serverRemoved = serverRemoved;
        }

        public override DataGroupEventType Type => DataGroupEventType.StreamRemoved;
    }
}
