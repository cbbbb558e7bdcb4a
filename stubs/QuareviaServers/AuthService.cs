// Stand-in for the QUAREVIA authentication web service (SOAP 1.1, document/literal wrapped, namespace
// http://www.quarevia.com/Authentication), which can't be had. It listens on 127.0.0.1, gives each
// authenticated trader a security token (ROM number and session info), balances a known token over
// the data and metadata server addresses it is given, and ends the token at log out.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace QuareviaServers
{
    public sealed class AuthService : SoapService
    {
        public const string Namespace = "http://www.quarevia.com/Authentication";

        private readonly Dictionary<uint, string> _tokens = new Dictionary<uint, string>();
        private readonly string _dataServer;
        private readonly string _metadataServer;
        private uint _lastRomNumber;

        /// <summary>Listens on http://127.0.0.1:port/AuthService.asmx.</summary>
        public AuthService(int port, string dataServerAddress, string metadataServerAddress)
            : base(port, "AuthService.asmx", Namespace)
        {
            _dataServer = dataServerAddress;
            _metadataServer = metadataServerAddress;
        }

        /// <summary>The traders holding a token now, by ROM number.</summary>
        public IDictionary<uint, string> LoggedIn
        {
            get { lock (_tokens) return new Dictionary<uint, string>(_tokens); }
        }

        protected override string BindingName
        {
            get { return "AuthServiceSoap"; }
        }

        protected override string[] Operations
        {
            get { return new[] { "AuthenticateCqgt", "ReauthenticateCqgt", "BalanceClient", "LogOut", "ReportClientActivity", "GetVersion" }; }
        }

        protected override object Answer(string operation, XElement request)
        {
            switch (operation)
            {
                case "AuthenticateCqgt":
                case "AuthenticateCqgtExt":
                    return authenticate(Parameter(request, "gwTraderName"), null);
                case "ReauthenticateCqgt":
                case "ReauthenticateCqgtExt":
                    return authenticate(Parameter(request, "gwTraderName"), (uint?)request.Element(Ns + "previousRomNumber"));
                case "BalanceClient":
                    return balance(request);
                case "LogOut":
                    return endToken(request.Element(Ns + "token")) ? "Success" : "NotAuthenticated";
                case "ReportClientActivity":
                    return knownToken(request.Element(Ns + "token")) ? "Success" : "NotAuthenticated";
                case "GetVersion":
                    return "1.0";
                default:
                    throw new InvalidOperationException("Unknown operation " + operation);
            }
        }

        private object authenticate(string traderName, uint? previousRomNumber)
        {
            if (string.IsNullOrEmpty(traderName))
            {
                return new XElement(Ns + "RequestStatus", "NotAuthenticated");
            }
            uint romNumber;
            lock (_tokens)
            {
                if (previousRomNumber.HasValue)
                {
                    _tokens.Remove(previousRomNumber.Value);
                }
                romNumber = ++_lastRomNumber;
                _tokens[romNumber] = traderName;
            }
            var sessionInfo = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(sessionInfo);
            }
            return new object[]
            {
                new XElement(Ns + "Token",
                    new XElement(Ns + "SessionInfo", Convert.ToBase64String(sessionInfo)),
                    new XElement(Ns + "ClientRomNumber", romNumber)),
                new XElement(Ns + "RequestStatus", "Success")
            };
        }

        private object balance(XElement request)
        {
            if (!knownToken(request.Element(Ns + "token")))
            {
                return new XElement(Ns + "RequestStatus", "NotAuthenticated");
            }
            // ServiceTypes is a flags enum: DataServer = 1, MetadataServer = 2, written as names.
            string types = Parameter(request, "type") ?? string.Empty;
            var servers = new XElement(Ns + "Servers");
            if (types.Contains("DataServer"))
            {
                servers.Add(server("DataServer", _dataServer));
            }
            if (types.Contains("MetadataServer"))
            {
                servers.Add(server("MetadataServer", _metadataServer));
            }
            return new object[] { servers, new XElement(Ns + "RequestStatus", "Success") };
        }

        private XElement server(string type, string address)
        {
            return new XElement(Ns + "ServerInfo", new XElement(Ns + "ServiceType", type), new XElement(Ns + "ExternalAddress", address));
        }

        private bool knownToken(XElement token)
        {
            uint? romNumber = token == null ? null : (uint?)token.Element(Ns + "ClientRomNumber");
            lock (_tokens)
            {
                return romNumber.HasValue && _tokens.ContainsKey(romNumber.Value);
            }
        }

        private bool endToken(XElement token)
        {
            uint? romNumber = token == null ? null : (uint?)token.Element(Ns + "ClientRomNumber");
            lock (_tokens)
            {
                return romNumber.HasValue && _tokens.Remove(romNumber.Value);
            }
        }
    }
}
