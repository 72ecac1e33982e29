/*
 * Defines the per-mode state that a consumer works through: fetching, commit, rollback and
 * release. NonTransactionalState fills in commit and rollback by throwing
 * InvalidOperationException, so its subclasses only fetch and dispose.
 */
using System;
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
    internal abstract class State : IDisposable
    {
        public abstract IMessage GetNext();
        public abstract void Commit();
        public abstract void Commit(IMessage msg);
        public abstract void Rollback();
        public abstract void Rollback(IMessage msg);
        public abstract void Dispose();
    }

    internal abstract class NonTransactionalState : State
    {
        /// <summary>
        /// Every commit and rollback overload here throws, so a consumer running on these states
        /// raises InvalidOperationException for them.
        /// </summary>
        public override void Commit()
        {
            throw new InvalidOperationException();
        }

        public override void Commit(IMessage msg)
        {
            throw new InvalidOperationException();
        }

        public override void Rollback()
        {
            throw new InvalidOperationException();
        }

        public override void Rollback(IMessage msg)
        {
            throw new InvalidOperationException();
        }
    }
}
