using System;
using System.IO;
using QUAREVIA.Trader.Core.Logger;

namespace QUAREVIA.Trader.DataAccess.Utility
{
    /// <summary>
    /// Reads the "key=value" lines of an ini file. Section headers, blank lines and comments (';' or
    /// '#') are skipped; a missing file has no values.
    /// </summary>
    internal sealed class IniFileParser
    {
        private readonly string _path;
        private readonly ILogger _logger;

        public IniFileParser(string path, ILogger logger)
        {
            _path = path;
            _logger = logger;
        }

        /// <summary>Hands each key and value to <paramref name="onValue"/>, which returns false to stop reading.</summary>
        public void Read(Func<string, string, bool> onValue)
        {
            if (!File.Exists(_path))
            {
                if (_logger.IsDebugEnabled)
                    _logger.Debug("Ini file not found: " + _path);
                return;
            }

            foreach (var rawLine in File.ReadAllLines(_path))
            {
                var line = rawLine.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#' || line[0] == '[')
                    continue;

                int separator = line.IndexOf('=');
                if (separator <= 0)
                {
                    _logger.Warn("Ini file " + _path + " has a line without a value: " + line);
                    continue;
                }

                if (!onValue(line.Substring(0, separator).Trim(), line.Substring(separator + 1).Trim()))
                    return;
            }
        }
    }
}
