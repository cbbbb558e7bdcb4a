/*
 * Derives and memoizes two forms of an instrument symbol: a base symbol cut before its third dot,
 * and an alternative name that swaps a leading put letter for a call letter or the reverse.
 * Results are kept in two static dictionaries, keyed by the input symbol and by the base symbol
 * respectively, until Clear runs. GetBaseSymbolForPreferences returns the alternative name for
 * symbols that start with the put marker and the base symbol otherwise.
 */
using System;
using System.Collections.Generic;

namespace QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement
{
    internal static class RequestedSymbolsCache
    {
        /// <summary>
        /// A null symbol throws from the dictionary lookup.
        /// </summary>
        public static string GetBaseSymbol(string symbol)
        {
            string baseSymbol;
            // try to find symbol in storage
            if (!_requestedBaseSymbols.TryGetValue(symbol, out baseSymbol))
            {
                // if cannot find base symbol in storage then do calculations
                baseSymbol = calculateBaseSymbol(symbol);
                // The result is stored even when it equals the input, so each symbol is computed
                // only once.
                _requestedBaseSymbols[symbol] = baseSymbol;
            }
            return baseSymbol;
        }

        public static string GetAlternativeName(string symbol)
        {
            // Alternative names are keyed by base symbol, so symbols that share a base share one
            // cached result.
            string baseSymbol = GetBaseSymbol(symbol);
            string alternativeName;
            // try to find symbol in storage
            if (!_requestedAlternativeNames.TryGetValue(baseSymbol, out alternativeName))
            {
                // if cannot find alternative name in storage then do calculations
                alternativeName = calculateAlternativeName(baseSymbol);
                // add newly calculated alternative name to storage
                _requestedAlternativeNames[baseSymbol] = alternativeName;
            }
            return alternativeName;
        }

        public static string GetBaseSymbolForPreferences(string symbol)
        {
            // For a put symbol the result is the call-side name: "P.X.Y.Z" has base "P.X.Y", whose
            // alternative is "C.X.Y".
            if (isSymbolPut(symbol))
            {
                return GetAlternativeName(symbol);
            }
            else
            {
                return GetBaseSymbol(symbol);
            }
        }

        public static void Clear()
        {
            // Both dictionaries are cleared together because alternative names are keyed by base
            // symbols.
            _requestedBaseSymbols.Clear();
            _requestedAlternativeNames.Clear();
        }

        private static bool isSymbolPut(string symbol)
        {
            if (String.IsNullOrEmpty(symbol))
            {
                return false;
            }
            string ucSymbol = symbol.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            // Needs more than two characters, a dot second and P first, ignoring case, so "p."
            // alone is not a put.
            return (ucSymbol.Length > 2) && (ucSymbol[1] == SEPARATOR_SYMBOL) && (ucSymbol[0] == CHAR_FOR_PUT);
        }

        private static string calculateAlternativeName(string symbol)
        {
            // Symbols without a dot at index 1 have no alternative and yield an empty string.
            if ((symbol.Length < 2) || (symbol[1] != SEPARATOR_SYMBOL))
            {
                return string.Empty;
            }

            // Lowercase letters match too, and the replacement letter is always uppercase: "p.A"
            // becomes "C.A".
            char firstSymbolCharUpper = symbol.ToUpper(System.Globalization.CultureInfo.InvariantCulture)[0];
            if (CHAR_FOR_PUT == firstSymbolCharUpper)
            {
                return CHAR_FOR_CALL + symbol.Substring(1);
            }
            if (CHAR_FOR_CALL == firstSymbolCharUpper)
            {
                return CHAR_FOR_PUT + symbol.Substring(1);
            }
            return string.Empty;
        }

        private static string calculateBaseSymbol(string symbol)
        {
            int separatorNumber = 0;
            int i = 0;
            // Stops right after the third dot, leaving i one past it.
            for (; (i < symbol.Length) && (separatorNumber < LAST_SEPARATOR_NUMBER); ++i)
            {
                if ('.' == symbol[i])
                {
                    ++separatorNumber;
                }
            }
            if (separatorNumber == LAST_SEPARATOR_NUMBER)
            {
                // Steps back onto the dot so Remove drops it and everything after: "A.B.C.D.E"
                // becomes "A.B.C".
                --i;
                return symbol.Remove(i, symbol.Length - i);
            }
            // for an usual futures must use a usual prifix
            if ((separatorNumber == 0) && !string.IsNullOrEmpty(symbol))
            {
                // For example, "XYZ" becomes "F.US.XYZ".
                return SYMBOL_PREFIX + symbol;
            }
            // Symbols with one or two dots, and the empty string, come back unchanged.
            return symbol;
        }

        private readonly static Dictionary<string, string> _requestedBaseSymbols = new Dictionary<string, string>();
        private readonly static Dictionary<string, string> _requestedAlternativeNames = new Dictionary<string, string>();

        private const char CHAR_FOR_PUT = 'P';
        private const char CHAR_FOR_CALL = 'C';
        private const int LAST_SEPARATOR_NUMBER = 3;
        private const char SEPARATOR_SYMBOL = '.';
        private const string SYMBOL_PREFIX = "F.US.";
    }
}
