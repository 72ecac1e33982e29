/*
 * Extensions that create a data group through the client session and wrap it in DataGroup.
 */
using System;
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
    static class nSessionEx
    {
        public static IDataGroup CreateDataGroup(this nSession session, string name)
        {
            nDataGroup nDataGroup = session.createDataGroup(name);
            return new DataGroup(nDataGroup);
        }

        public static IDataGroup CreateDataGroup(this nSession session, string name, ConflationBehaviour behaviour, TimeSpan interval)
        {
            // The interval is truncated to whole milliseconds, e.g. 1.7 ms becomes 1; behaviour is
            // passed as its integer value.
            nConflationAttributes conflationAttributes = new nConflationAttributes((int)behaviour, (long)interval.TotalMilliseconds);
            nDataGroup nDataGroup = session.createDataGroup(name, null, conflationAttributes);
            return new DataGroup(nDataGroup);
        }
    }
}
