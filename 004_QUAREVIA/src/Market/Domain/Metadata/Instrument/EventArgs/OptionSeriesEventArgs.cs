/*
 * Event data holding an option series id, which OptionCommodityMetadata raises when it adds or
 * removes a series.
 */
using System;

namespace QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs
{
    public class OptionSeriesEventArgs : System.EventArgs
    {
        public readonly int OptionSeriesId;

        public OptionSeriesEventArgs(int optionSeriesId)
        {
            OptionSeriesId = optionSeriesId;
        }
    }
}
