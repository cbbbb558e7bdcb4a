using System;
using System.Xml.Linq;
using QUAREVIA.Trader.DataAccess.Utility;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    /// <summary>Describes this client to the authentication service.</summary>
    internal static class AuthenticationContext
    {
        /// <summary>The client information the authenticate calls send: version, OS and runtime.</summary>
        public static string GetClientInfoXml()
        {
            return new XElement("ClientInfo",
                new XAttribute("version", ConfigurationSettings.ClientVersion),
                new XAttribute("os", Environment.OSVersion.ToString()),
                new XAttribute("runtime", Environment.Version.ToString())).ToString(SaveOptions.DisableFormatting);
        }
    }
}
