namespace QUAREVIA.Trader.Core.Utility
{
    /// <summary>
    /// Contains information about instrument symbol format
    /// </summary>
    public static class SymbolInfo
    { 
        /// <summary>
        /// Detects whether the provided symbol is an option.
        /// </summary>
        /// <param name="symbol">Symbol to validate.</param>
        /// <returns>True if the symbol is an option.</returns>
        public static bool IsOption(string symbol)
        {
            // The symbol must not be null; the prefix test uses the current culture.
            return symbol.StartsWith("C.") || symbol.StartsWith("P.");
        }

        /// <summary>
        /// Detects whether the provided symbol is an 'F' or not
        /// </summary>
        /// <param name="symbol">Symbol</param>
        /// <returns>True if the symbol a 'F', other case false</returns>
        public static bool IsFuture(string symbol)
        {
            return symbol.StartsWith("F.");
        }

        /// <summary>
        /// Detects whether the provided symbol is an 'X' or not
        /// </summary>
        /// <param name="symbol">Symbol</param>
        /// <returns>True if the symbol is an 'X', other case false</returns>
        public static bool IsFXInstrument(string symbol)
        {
            return symbol.StartsWith("X.");
        }

        /// <summary>
        /// Detects whether the provided symbol is a future or 'X' instrument
        /// </summary>
        /// <param name="symbol">Symbol</param>
        /// <returns>True if the symbol a 'F' or 'X', other case false</returns>
        public static bool IsFutureOrFX(string symbol)
        {
            // True when the symbol has either the "F." or the "X." prefix.
            return IsFuture(symbol) || IsFXInstrument(symbol);
        }
    }
}
