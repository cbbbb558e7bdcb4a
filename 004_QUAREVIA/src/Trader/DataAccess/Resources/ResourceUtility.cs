/*
 * Reads this layer's localized strings from the resource embedded in this assembly under the
 * class's full name. GetString(name) uses the current UI culture, and both overloads return null
 * for an unknown name.
 */
using System.Globalization;
using System.Resources;

namespace QUAREVIA.Trader.DataAccess.Resources
{
    /// <summary>
    /// The messages of the data access layer (ResourceUtility.resx, embedded under this class's name).
    /// </summary>
    internal static class ResourceUtility
    {
        /// <summary>
        /// Created once at type initialization and shared by every caller.
        /// </summary>
        private static readonly ResourceManager _resourceManager =
            new ResourceManager(typeof(ResourceUtility).FullName, typeof(ResourceUtility).Assembly);

        public static ResourceManager ResourceManager
        {
            get { return _resourceManager; }
        }

        public static string GetString(string name)
        {
            return _resourceManager.GetString(name);
        }

        public static string GetString(string name, CultureInfo culture)
        {
            return _resourceManager.GetString(name, culture);
        }
    }
}
