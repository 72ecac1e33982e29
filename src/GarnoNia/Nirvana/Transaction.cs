/*
 * Wraps a library transaction on one channel, with a commit timeout taken from the given TimeSpan.
 * Send converts a message and hands it to the subclass's OnSend. Commit and Rollback forward to
 * the library and record the outcome, so that Dispose can abort a transaction left open.
 */
using System;
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
    internal abstract class Transaction : ITransaction
    {
        #region Fields

        protected readonly nTransaction tx;
        protected bool commited;
        protected bool aborted;

        #endregion
    
        #region Constructors

        protected Transaction(nAbstractChannel channel, TimeSpan timeout)
        {
            // The timeout is truncated to whole milliseconds; for example, 2.5 seconds becomes
            // 2500 and TimeSpan.Zero becomes 0.
            var attributes = new nTransactionAttributes(channel, -2, (long)timeout.TotalMilliseconds);
            tx = nTransactionFactory.create(attributes);
        }

        #endregion

        #region ITransaction Members

        /// <summary>
        /// The flag is set only after commit returns, so a commit that throws leaves Dispose free
        /// to try an abort.
        /// </summary>
        public void Commit()
        {
            tx.commit();
            commited = true;
        }

        public void Rollback()
        {
            tx.abort();
            aborted = true;
        }

        public void Dispose()
        {
            // A transaction that was neither committed nor rolled back is aborted here, and an
            // unknown-id exception from that abort is swallowed.
            if (!commited && !aborted)
            {
                try
                {
                    tx.abort();
                }
                catch (nTransactionNoSuchTXIDException)
                {
                }
                aborted = true;
            }
        }
    
        #endregion

        public void Send( IMessage message )
        {
            nConsumeEvent evt = message.ToConsumeEvent();
            OnSend(evt);
        }

        protected abstract void OnSend(nConsumeEvent message);
    }
}
