/*
 * Numbers quotes within one timestamp. The quote time is converted to time atoms, and the static
 * counter restarts at 1 when a later timestamp arrives and otherwise rises by one, so three quotes
 * sharing a time get 1, 2 and 3.
 */
namespace QUAREVIA.Market.Service.QPAdapter.Helpers
{
    using QUAREVIA.Framework.Core.Utility;
    using QUAREVIA.Framework.Domain.DataContract;

    internal static class SequenceNumberGenerator
    {
        private static long _lastTimestamp;
        private static ushort _lastSequenceNumber;

        public static ushort Generate(ITimeSeriesData quote)
        {
            long timestamp = TimeUtilities.ToQUAREVIATimeAtoms(quote.UtcDateTime);

            if (_lastSequenceNumber != 0)
            {
                if (timestamp > _lastTimestamp)
                    _lastSequenceNumber = 0;
            }

            _lastTimestamp = timestamp;

            _lastSequenceNumber = (ushort)(_lastSequenceNumber + 1);

            return _lastSequenceNumber;
        }
    }
}
