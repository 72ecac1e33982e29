/*
 * A state with no message source: GetNext throws NotSupportedException, and Dispose has nothing to
 * release.
 */
#region Using Directives

using System;

using com.lanritro.nirvana.client;

#endregion

namespace GarnoNia.Nirvana
{
    internal class InactiveState : NonTransactionalState
    {
        #region Overrides

        public override IMessage GetNext()
        {
            throw new NotSupportedException();
        }

        public override void Dispose()
        {
            // do nothing
        }

        #endregion
    }
}
