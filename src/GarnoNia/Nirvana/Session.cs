/*
 * Gives a public session facade over an InternalSession created from one URL, several URLs, or a
 * set of attributes. Properties, events, Initialize and Dispose all pass straight through to that
 * inner session. Event handlers are attached to the inner session itself, so they fire for its
 * raised events.
 */
using System;
using System.Collections.Generic;
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
    public class Session : ISession
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so every member acts on the same
        /// inner session.
        /// </summary>
        readonly InternalSession session;

        public ISessionAttributes Settings {
            get { return session.Settings; }
        }
        public string Subject {
            get { return session.Subject; }
        }

        public IDataGroupSession DataGroups {
            get {
                return session.DataGroups;
            }
        }
        public ITopicSession Topics {
            get {
                return session.Topics;
            }
        }
        public IQueueSession Queues {
            get {
                return session.Queues;
            }
        }

        /// <summary>
        /// Custom add/remove accessors keep no handler list here; subscribing and unsubscribing
        /// change the inner session's event directly.
        /// </summary>
        public event EventHandler<AsyncExceptionEventArgs> AsynchronousExceptionRaised {
            add {
                session.AsynchronousExceptionRaised += value;
            }
            remove {
                session.AsynchronousExceptionRaised -= value;
            }
        }
        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged {
            add {
                session.ConnectionStatusChanged += value;
            }
            remove {
                session.ConnectionStatusChanged -= value;
            }
        }
        public event EventHandler<EventArgs> Disposed {
            add {
                session.Disposed += value;
            }
            remove {
                session.Disposed -= value;
            }
        }

        /// <summary>
        /// Each constructor only builds the inner session; connecting is left to Initialize.
        /// </summary>
        public Session(string url)
        {
            session = new InternalSession(url);
        }
        public Session(IEnumerable<string> urls)
        {
            session = new InternalSession(urls);
        }
        public Session(ISessionAttributes attributes)
        {
            session = new InternalSession(attributes);
        }

        /// <summary>
        /// Forwards directly with no added checks, so the rules for calling it twice, or after
        /// Dispose, are those of the inner session.
        /// </summary>
        public void Initialize() {
            session.Initialize();
        }
        public void Dispose() {
            session.Dispose();
        }
    }
}
