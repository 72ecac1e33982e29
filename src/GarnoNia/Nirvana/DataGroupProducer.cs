/*
 * A producer for a data group destination that forwards each sent event through the fixture to the
 * wrapped client data group. It rejects transactions and every purge overload by throwing
 * exceptions.
 */
namespace GarnoNia.Nirvana
{
    using System;

    using com.lanritro.nirvana.client;

    class DataGroupProducer : Producer
    {
        private readonly IOperationFixture fixture;
        private readonly DataGroup dataGroup;

        /// <summary>
        /// The base destination is built from the given name, not from the data group, so the two
        /// names can differ.
        /// </summary>
        public DataGroupProducer(string name, IOperationFixture fixture, DataGroup dataGroup)
            : base(new Destination(name, DestinationType.DataGroup))
        {
            this.fixture = fixture;
            this.dataGroup = dataGroup;
        }

        public override ITransaction CreateTransaction(TimeSpan commitTimeout)
        {
            throw new NotImplementedException("data groups don't support transactions - maybe this will be like a batch");
        }

        /// <summary>
        /// Delivers the event through the fixture, using the wrapped client data group.
        /// </summary>
        protected override void OnSend(nConsumeEvent evt)
        {
            fixture.Send(evt,dataGroup.nDataGroup);
        }

        /// <summary>
        /// None of the purge overloads is supported, and each throws NotSupportedException.
        /// </summary>
        public override void Purge(long eventId)
        {
            throw new NotSupportedException();
        }

        public override void Purge(long eventId, bool purgeJoins)
        {
            throw new NotSupportedException();
        }

        public override void Purge()
        {
            throw new NotSupportedException();
        }

        public override void Purge(string filter)
        {
            throw new NotSupportedException();
        }

        public override void Purge(long startId, long endId)
        {
            throw new NotSupportedException();
        }

        public override void Purge(long startId, long endId, string filter)
        {
            throw new NotSupportedException();
        }
    }
}
