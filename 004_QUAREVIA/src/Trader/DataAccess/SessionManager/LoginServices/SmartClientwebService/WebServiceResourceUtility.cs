/*
 * Creates on demand a ResourceManager for smart-client web service strings; every member calls
 * checkResourceManager first, so the manager exists before it is used. Error numbers map to
 * resource keys, and an error falls back to its own Message when no resource exists.
 */
using System.Reflection;
using System.Resources;

using QUAREVIA.Trader.DataAccess.SCWebService;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService
{
    public static class WebServiceResourceUtility
    {
        public const string WEB_SERVICE_ERROR_ID_PREFIX = "WebServiceErrorID_";

        private static ResourceManager _resources;

        public static ResourceManager ResourceManager
        {
            get
            {
                checkResourceManager();
                return _resources;
            }
        }

        /// <summary>
        /// Error number 42 looks up "WebServiceErrorID_42"; if no string exists, error.Message is
        /// returned unchanged.
        /// </summary>
        public static string GetLocalizedErrorString(SmartClientWebServiceError error)
        {
            checkResourceManager();
            string result = error.Message;
            if (_resources != null)
            {
                string resultFromResource = _resources.GetString(
                    WEB_SERVICE_ERROR_ID_PREFIX + error.Number);
                if (resultFromResource != null)
                {
                    result = resultFromResource;
                }
            }
            return result;
        }

        /// <summary>
        /// ResourceManager.GetString returns null when stringId is not found.
        /// </summary>
        public static string GetString(string stringId)
        {
            checkResourceManager();
            return _resources.GetString(stringId);
        }

        /// <summary>
        /// Builds the manager on the first call only; later calls reuse the same instance.
        /// </summary>
        private static void checkResourceManager()
        {
            if (_resources == null)
            {
                _resources = new ResourceManager("QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService.Resources.Strings",
                    typeof (WebServiceResourceUtility).Assembly);
            }
        }
    }
}
