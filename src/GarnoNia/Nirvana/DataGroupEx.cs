/*
 * Maps an IDataGroup to the client's nDataGroup type.
 */
namespace GarnoNia.Nirvana
{
    using System.Linq;

    static class DataGroupEx
    {
        public static com.lanritro.nirvana.client.nDataGroup TonDataGroup(this IDataGroup dataGroup, com.lanritro.nirvana.client.nSession session)
        {
            var dg = dataGroup as DataGroup;
            // Other implementations are looked up by name in the session. The result is null if no
            // group matches, and SingleOrDefault throws if several match.
            return dg != null ? dg.nDataGroup : session.getDataGroups().Where(x => x.Name == dataGroup.Name).SingleOrDefault();
        }
    }
}
