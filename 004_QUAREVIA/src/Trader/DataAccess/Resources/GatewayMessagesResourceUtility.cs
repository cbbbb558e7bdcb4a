/*
 * Translates gateway text messages into the culture named by BrandInfo.UICulture. A message is
 * matched against the invariant resource values, and the localized string under the same key is
 * returned. Forced-logoff messages first try a pattern: the invariant ForcedLogoff.Message
 * resource is used as a regex, and the text captured by its first group is carried into the
 * localized template. When the pattern step fails, they fall back to the same exact-text lookup.
 */
using System.Globalization;
using System.Resources;
using System.Text.RegularExpressions;
using QUAREVIA.Trader.Brand;

namespace QUAREVIA.Trader.DataAccess.Resources
{
    public static class GatewayMessagesResourceUtility
    {
        private static readonly ResourceManager _forcedLogoffResourceManager = 
            new ResourceManager("QUAREVIA.Trader.DataAccess.Resources.ForcedLogoffStrings",
            typeof (GatewayMessagesResourceUtility).Assembly);
        private static readonly ResourceManager _passwordChangeResourceManager =
            new ResourceManager("QUAREVIA.Trader.DataAccess.Resources.PasswordChangeAckStrings",
            typeof(GatewayMessagesResourceUtility).Assembly);
        private static readonly ResourceManager _logonAckResourceManager =
            new ResourceManager("QUAREVIA.Trader.DataAccess.Resources.LogonAckStrings",
            typeof(GatewayMessagesResourceUtility).Assembly);

        /// <summary>
        /// Created once when the type initializes, so every lookup uses the same UI culture.
        /// </summary>
        private static CultureInfo _uiCulture = new CultureInfo(BrandInfo.UICulture);

        /// <summary>
        /// Together with the group name, these rebuild the literal "(?&lt;name&gt;.*)" text that
        /// the localized template must contain to receive the captured value.
        /// </summary>
        private const string GROUP_START = "(?<";
        private const string GROUP_END = ">.*)";

        private const string FORCED_LOGOFF_MESSAGE = "ForcedLogoff.Message";

        public static string GetLocalizedMessageForPasswordChangeAckFailureMessage(string invariantMessage)
        {
            return getLocalizedMessage(invariantMessage, _passwordChangeResourceManager);
        }

        public static string GetLocalizedMessageForLogonAckFailureMessage(string invariantMessage)
        {
            return getLocalizedMessage(invariantMessage, _logonAckResourceManager);
        }

        /// <summary>
        /// Given an invariant pattern "Logged off by (?&lt;who&gt;.*)" and the message "Logged off
        /// by desk", the localized template's "(?&lt;who&gt;.*)" is replaced with "desk". A missing
        /// resource, a failed match or an empty localized value falls through to exact-text
        /// matching.
        /// </summary>
        public static string GetLocalizedMessageForForcedLogoffMessage(string invariantMessage)
        {
            string invariantRegDataValue = _forcedLogoffResourceManager.GetString(FORCED_LOGOFF_MESSAGE,
                                                                                  CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(invariantRegDataValue))
            {
                Regex regex = new Regex(invariantRegDataValue);
                Match invariantRegMatch = regex.Match(invariantMessage);
                if (invariantRegMatch.Success)
                {
                    string uiRegDataValue =
                        _forcedLogoffResourceManager.GetString(FORCED_LOGOFF_MESSAGE, _uiCulture);
                    if (!string.IsNullOrEmpty(uiRegDataValue))
                    {
                        string groupName = regex.GroupNameFromNumber(1);
                        return uiRegDataValue.Replace(GROUP_START + groupName + GROUP_END, invariantRegMatch.Groups[groupName].Value);
                    }
                }
            }
            return getLocalizedMessage(invariantMessage, _forcedLogoffResourceManager);
        }

        /// <summary>
        /// A null message returns an empty string. Otherwise the message is trimmed, compared
        /// ordinally with each trimmed invariant value, and the first match's key is read in the UI
        /// culture. With no match, the trimmed message is returned.
        /// </summary>
        private static string getLocalizedMessage(string invariantMessage, ResourceManager rm)
        {
            if (invariantMessage == null)
            {
                invariantMessage = string.Empty;
            }
            else
            {
                invariantMessage = invariantMessage.Trim();
                ResourceSet rs = rm.GetResourceSet(CultureInfo.InvariantCulture, true, true);
                foreach (System.Collections.DictionaryEntry entry in rs)
                {
                    if (string.CompareOrdinal(invariantMessage, entry.Value.ToString().Trim()) == 0)
                    {
                        return rm.GetString(entry.Key.ToString(), _uiCulture);
                    }
                }
            }
            return invariantMessage;
        }
    }
}
