using System.Reflection;
using System.Resources;

namespace QUAREVIA.Trader.Domain.Instruments.Resources
{
    /// <summary>
    /// A helper class to ease working with the ResourceManager class.
    /// </summary>
    internal static class ResourceUtility
    {
        /// <summary>
        /// Created once per type and shared; resources are looked up by this base name in the
        /// Instruments assembly.
        /// </summary>
        private static ResourceManager _commonResourceManager =
            new ResourceManager("QUAREVIA.Trader.Domain.Instruments.Resources.Strings", typeof(ResourceUtility).Assembly);

        /// <summary>
        /// Returns the common uri id resource manager.
        /// </summary>
        public static ResourceManager CommonResourceManager
        {
            get
            {
                return _commonResourceManager;
            }
        }
    }
}
