/*
 * Maps an IDataStream to the client's nDataStream type.
 */
namespace GarnoNia.Nirvana
{
    using com.lanritro.nirvana.client;

    static class DataStreamEx
    {
        public static nDataStream TonDataStream(this IDataStream dataStream)
        {
            var ds = dataStream as DataStream;

            // A DataStream returns its wrapped stream, and other implementations get a new one
            // built from their name and subject.
            return ds != null
                       ? ds._stream
                       : new nDataStream(dataStream.Name, dataStream.Subject);
        }
    }
}
