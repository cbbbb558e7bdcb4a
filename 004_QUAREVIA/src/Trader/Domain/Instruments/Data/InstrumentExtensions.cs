using System;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Conversions between the gateway symbol format (dot-separated parts) and the long symbol
    /// format, plus derived market values for an instrument.
    /// </summary>
    public static class InstrumentExtensions
    {
        private const char GATEWAY_NAME_PARTS_SEPARATOR = '.';
        private const string GATEWAY_NAME_PARTS_SEPARATOR_STRING = ".";
        private const char CHAR_FOR_FUTURE = 'F';
        private const char CHAR_FOR_PUT = 'P';
        private const char CHAR_FOR_CALL = 'C';
        private const char CHAR_FOR_INDEX = 'X';

        /// <summary>
        /// Splits the gateway name of the instrument on parts using the gateway name parts separator
        /// </summary>
        /// <param name="instrument">The instrument to be split</param>
        /// <returns>Array of parts of the gateway name</returns>
        public static string[] GetGatewayNameParts(this IInstrument instrument)
        {
            // A name with no separator yields a one-element array holding the whole name.
            return instrument.FullNameInGatewayFormat.Split(GATEWAY_NAME_PARTS_SEPARATOR);
        }

        /// <summary>
        /// Converts the specified parts to a string according to the gateway name format
        /// </summary>
        /// <param name="parts">Parts to be joined in order</param>
        /// <returns>String created from parts</returns>
        public static string BuildInstrumentNameFromParts(params string[] parts)
        {
            // Joining is the inverse of GetGatewayNameParts only when no part itself contains the
            // separator.
            return String.Join(GATEWAY_NAME_PARTS_SEPARATOR_STRING, parts);
        }

        /// <summary>
        /// Returns a long symbol name to replace an old getter until switching to GatewayName is complete
        /// </summary>
        public static string GetSymbolLongName(this IInstrument instrument)
        {
            return instrument.FullNameInGatewayFormat.ConvertGatewayNameIntoLongSymbol();
        }

        /// <summary>
        /// Converts the specified gateway name into a long name
        /// </summary>
        public static string ConvertGatewayNameIntoLongSymbol(this string gwName)
        {
            // Null and empty names are returned unchanged so callers need no separate check.
            if (String.IsNullOrEmpty(gwName))
            {
                return gwName;
            }
            // The first character encodes the instrument kind: F future, C call, P put; anything
            // else passes through unchanged.
            switch (gwName[0])
            {
                // Only the last separator is removed; a future name without any separator would
                // make LastIndexOf return -1 and Remove throw.
                case CHAR_FOR_FUTURE:
                    // long name didn't have a dot before last 3 characters of the symbol name
                    return gwName.Remove(gwName.LastIndexOf(GATEWAY_NAME_PARTS_SEPARATOR), 1);
                // Options carry two separators near the end, so the last one is removed twice,
                // working right to left so earlier positions stay valid.
                case CHAR_FOR_CALL:
                case CHAR_FOR_PUT:
                    // gateway name for options has a dot before exactly 3 characters of the fut contract name
                    gwName = gwName.Remove(gwName.LastIndexOf(GATEWAY_NAME_PARTS_SEPARATOR), 1);
                    // also it had a period before the exchange name
                    return gwName.Remove(gwName.LastIndexOf(GATEWAY_NAME_PARTS_SEPARATOR), 1);
                default:
                    return gwName;
            }
        }

        /// <summary>
        /// Returns a short symbol name (without suffixes) to replace an old getter until switching to GatewayName is complete
        /// </summary>
        public static string GetSymbolShortName(this IInstrument instrument)
        {
            // Same dispatch as ConvertGatewayNameIntoLongSymbol, but futures and indexes take the
            // display name instead of editing the string.
            string result = instrument.FullNameInGatewayFormat;
            if (String.IsNullOrEmpty(result))
            {
                return result;
            }
            switch (result[0])
            {
                case CHAR_FOR_FUTURE:
                    // for index/future use display name - it contains index/future name without exchange part, e.g. 'DJ.X.US' -> 'DJ'
                case CHAR_FOR_INDEX:
                    return instrument.DisplayName;
                case CHAR_FOR_CALL:
                case CHAR_FOR_PUT:
                    // gateway name for options has a dot before exactly 3 characters of the fut contract name, remove it to get the parent name 
                    result = result.Remove(result.LastIndexOf(GATEWAY_NAME_PARTS_SEPARATOR), 1);
                    // also it had a period before the exchange name
                    return result.Remove(result.LastIndexOf(GATEWAY_NAME_PARTS_SEPARATOR), 1);
                default:
                    return result;
            }
        }

        /// <summary>
        /// Converts the specified long symbol name into a string name according to the gateway name format
        /// </summary>
        public static string ConvertLongSymbolIntoGatewayName(this string longSymbolName)
        {
            if (String.IsNullOrEmpty(longSymbolName))
            {
                return longSymbolName;
            }
            // Names of three characters or fewer are returned as is, since no suffix can be split
            // off them.
            int nameLength = longSymbolName.Length;
            // '.XYZ' suffixes always have 4 chars, all simple names have more then 3 chars
            if (nameLength <= 3)
                return longSymbolName;
            switch (longSymbolName[0])
            {
                case CHAR_FOR_FUTURE:
                    // long name didn't have a dot before last 3 characters of the exchange part of the symbol name
                    return longSymbolName.Insert(nameLength - 3, GATEWAY_NAME_PARTS_SEPARATOR_STRING);
                case CHAR_FOR_CALL:
                case CHAR_FOR_PUT:
                    // for options, gateway name should be presented with two points - one to separate contract name
                    // and second for exchange name - find exchange name from the long symbol: exchange
                    // have a digit at the end, e.g. SPE-08, NYM-09
                    int i = nameLength - 1;
                    // Scans back over trailing digits; i ends on the last non-digit, or at 0 if
                    // every character after the first is a digit.
                    for (; i != 0; i--)
                    {
                        if (!Char.IsDigit(longSymbolName[i]))
                        {
                            break;
                        }
                    }
                    // verify that we have the exchange to separate
                    if (i + 3 > nameLength)
                    {
                        return longSymbolName;
                    }
                    // separate at the end - not to shift right bound
                    longSymbolName = longSymbolName.Insert(i, GATEWAY_NAME_PARTS_SEPARATOR_STRING);
                    // and after the contract name
                    return longSymbolName.Insert(i + 4, GATEWAY_NAME_PARTS_SEPARATOR_STRING);
                default:
                    return longSymbolName;
            }
        }

        /// <summary>
        /// Returns a boolean value representing whether the instrument is option
        /// </summary>
        public static bool IsOptionInstrument(this IInstrument instrument)
        {
            return instrument.GetMetadata().IsOptionInstrument();
        }

        /// <summary>
        /// Returns a boolean value representing whether the instrument is an option
        /// </summary>
        public static bool IsOptionInstrument(this InstrumentMetadata metadata)
        {
            return metadata.InstrumentType == InstrumentType.Call || metadata.InstrumentType == InstrumentType.Put;
        }

        /// <summary>
        /// Performs common calculation of percent change of the instrument
        /// </summary>
        /// <param name="lastPrice">Actual last price</param>
        public static double? GetPercentNetChange(this IInstrument instrument, QUAREVIA.Trader.DataAccess.DataServer.Price.ScaledPrice lastPrice)
        {
            // Percent change is measured against yesterday's settlement, or last price when there
            // is no settlement.
            QUAREVIA.Trader.DataAccess.DataServer.Price.ScaledPrice settlementOrLastPrice = instrument.YesterdayBarSettlementOrLast;
            if (settlementOrLastPrice != null && lastPrice != null)
            {
                decimal previousPrice = settlementOrLastPrice.DecimalPrice;
                // A zero base price yields null rather than a division by zero.
                if (previousPrice != 0)
                {
                    // Decimal arithmetic, converted to double only at the end, e.g. 101 against
                    // 100 gives 1.0.
                    return (double)((lastPrice.DecimalPrice - previousPrice) / previousPrice * 100m);
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the maximum value out of the time for best bid and best ask for the option contracts
        /// </summary>
        public static DateTime? GetBidAskTime(this IInstrument instrument)
        {
            // Only options report a bid/ask time; at least one of the two times must be set.
            if (instrument.IsOptionInstrument() &&
                (instrument.BestAskTime != null || instrument.BestBidTime != null))
            {
                // Returns the later of the two times; Nullable.Compare ranks null lowest, so a
                // single set time wins.
                return Nullable.Compare(instrument.BestAskTime, instrument.BestBidTime) <= 0 ? instrument.BestBidTime : instrument.BestAskTime;
            }
            return null;
        }
    }
}
