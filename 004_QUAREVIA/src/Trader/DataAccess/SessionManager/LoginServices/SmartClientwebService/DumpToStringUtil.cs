/*
 * Formats CheckForUpdateResult for log lines: one method writes its scalar fields as Name=value
 * pairs, the other lists the server addresses it names. Both return "<null>" for a null result and
 * treat missing arrays as empty.
 */
using System.Linq;
using System.Text;
using QUAREVIA.Trader.DataAccess.SCWebService;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService
{
    /// <summary>Texts of the SmartClient web service's answers for the log.</summary>
    internal static class DumpToStringUtil
    {
        public static string DumpWebServiceResults(CheckForUpdateResult result)
        {
            if (result == null)
                return "<null>";

            return new StringBuilder()
                .AppendFormat("UpdateRequired={0}; UpdateAvailable={1}; UpdateVersion={2}; AgreementRequired={3}; ",
                    result.UpdateRequired, result.UpdateAvailable, result.UpdateVersion, result.AgreementRequired)
                .AppendFormat("Version={0}; TraderID={1}; Location={2}; OneTimePasswordRequired={3}; DataFeedVersion={4}; Error={5}",
                    result.Version, result.TraderID, result.Location, result.OneTimePasswordRequired, result.DataFeedVersion,
                    result.Error == null ? "none" : result.Error.Number + " " + result.Error.Message)
                .ToString();
        }

        public static string ServicesInformationToString(CheckForUpdateResult result)
        {
            if (result == null)
                return "<null>";

            var builder = new StringBuilder();
            // Listed servers come first and the single GatewayServer last, with nulls skipped. Two
            // listed servers plus a set GatewayServer give three Gateway entries, even when the
            // single one repeats a listed address.
            foreach (var server in (result.GatewayServers ?? new ServiceInfo[0]).Concat(new[] { result.GatewayServer }).Where(s => s != null))
                builder.AppendFormat("<Gateway: {0}:{1}>;", server.Address, server.Port);
            foreach (var server in result.LoginServers ?? new string[0])
                builder.AppendFormat("<Login: {0}>;", server);
            foreach (var server in result.NewsServers ?? new string[0])
                builder.AppendFormat("<News: {0}>;", server);
            return builder.ToString();
        }
    }
}
