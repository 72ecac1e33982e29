/*
 * The top-level disposable session. It holds the settings and subject, hands out the topic, queue
 * and data group sub-sessions, and has an Initialize step. It raises events for asynchronous
 * errors, connection status changes and disposal.
 */
using System;

namespace GarnoNia.Nirvana
{
    public interface ISession : IDisposable
    {
        ISessionAttributes Settings { get; }
        string Subject { get; }
        ITopicSession Topics { get; }
        IQueueSession Queues { get; }
        IDataGroupSession DataGroups { get; }
        void Initialize();
        event EventHandler<AsyncExceptionEventArgs> AsynchronousExceptionRaised;
        event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;
        event EventHandler<EventArgs> Disposed;
    }
}
