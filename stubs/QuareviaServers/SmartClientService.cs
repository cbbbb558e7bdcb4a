// Stand-in for the QUAREVIA smart client web service (SOAP 1.1, namespace http://quarevia.com/webservices/),
// which can't be had. It knows the traders it is given (name, password, trader id): for a known trader and
// password it answers the update check with the login (authentication) servers and the gateway addresses it
// is given, asks for the agreement until the trader accepts it, and serves the feature enablements it
// holds; a wrong name or password gets error 1.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace QuareviaServers
{
    /// <summary>
    /// On each call a trader is found by name, ignoring case, and by exact password. CheckForUpdate
    /// always names the first gateway as GatewayServer. Once a trader accepts the agreement, that
    /// stays set for the life of the service.
    /// </summary>
    public sealed class SmartClientService : SoapService
    {
        public const string Namespace = "http://quarevia.com/webservices/";
        public const int InvalidCredentialsError = 1;

        private sealed class Trader
        {
            public string Password;
            public int Id;
            public bool Accepted;
        }

        private readonly Dictionary<string, Trader> _traders = new Dictionary<string, Trader>(StringComparer.OrdinalIgnoreCase);
        private readonly string _loginServer;
        private readonly List<KeyValuePair<string, int>> _gateways = new List<KeyValuePair<string, int>>();

        /// <summary>Listens on http://127.0.0.1:port/SmartClientServices.asmx.</summary>
        public SmartClientService(int port, string loginServerUrl, string gatewayHost, int gatewayPort)
            : base(port, "SmartClientServices.asmx", Namespace)
        {
            _loginServer = loginServerUrl;
            AddGateway(gatewayHost, gatewayPort);
            FeatureEnablements = new List<KeyValuePair<int, string>>();
        }

        /// <summary>The feature enablements served to every trader (id, name).</summary>
        public List<KeyValuePair<int, string>> FeatureEnablements { get; private set; }

        /// <summary>Another gateway address, after those given before (the client fails over along them).</summary>
        public void AddGateway(string host, int port)
        {
            _gateways.Add(new KeyValuePair<string, int>(host, port));
        }

        public void AddTrader(string name, string password, int traderId)
        {
            lock (_traders)
            {
                _traders[name] = new Trader { Password = password, Id = traderId };
            }
        }

        protected override string BindingName
        {
            get { return "SmartClientServicesSoap"; }
        }

        protected override string[] Operations
        {
            get { return new[] { "CheckForUpdate", "SetTraderAcceptance", "SetTraderAcceptance_4_1", "GetFeatureEnablements", "GetFeatureEnablements_4_1" }; }
        }

        protected override object Answer(string operation, XElement request)
        {
            Trader trader = find(Parameter(request, "username") ?? Parameter(request, "login"), Parameter(request, "password"));
            switch (operation)
            {
                case "CheckForUpdate":
                    return trader == null ? error() : new object[]
                    {
                        new XElement(Ns + "UpdateRequired", false),
                        new XElement(Ns + "UpdateAvailable", false),
                        gateway("GatewayServer", _gateways[0]),
                        new XElement(Ns + "AgreementRequired", !trader.Accepted),
                        new XElement(Ns + "Version", Parameter(request, "version")),
                        new XElement(Ns + "GatewayServers", _gateways.Select(g => gateway("ServiceInfo", g))),
                        new XElement(Ns + "LoginServers", new XElement(Ns + "string", _loginServer)),
                        new XElement(Ns + "Location", "LOCAL"),
                        new XElement(Ns + "TraderID", trader.Id),
                        new XElement(Ns + "OneTimePasswordRequired", false),
                        new XElement(Ns + "DataFeedVersion", 0)
                    };
                case "SetTraderAcceptance":
                case "SetTraderAcceptance_4_1":
                    if (trader == null)
                    {
                        return errorContent();
                    }
                    lock (_traders)
                    {
                        trader.Accepted = true;
                    }
                    return null;
                case "GetFeatureEnablements":
                case "GetFeatureEnablements_4_1":
                    return trader == null ? error() : new XElement(Ns + "FeatureEnablements",
                        FeatureEnablements.Select(f => new XElement(Ns + "FeatureEnablement",
                            new XElement(Ns + "ID", f.Key), new XElement(Ns + "GroupID", 0), new XElement(Ns + "Name", f.Value),
                            new XElement(Ns + "InfoBit", 0), new XElement(Ns + "InfoGroup", 0))));
                default:
                    throw new InvalidOperationException("Unknown operation " + operation);
            }
        }

        private Trader find(string name, string password)
        {
            Trader trader;
            lock (_traders)
            {
                return name != null && _traders.TryGetValue(name, out trader) && trader.Password == password ? trader : null;
            }
        }

        private XElement gateway(string elementName, KeyValuePair<string, int> address)
        {
            return new XElement(Ns + elementName,
                new XElement(Ns + "Address", address.Key), new XElement(Ns + "Port", address.Value),
                new XElement(Ns + "IsCompressed", false), new XElement(Ns + "IsEncrypted", false));
        }

        private XElement error()
        {
            return new XElement(Ns + "Error", errorContent());
        }

        private object[] errorContent()
        {
            return new object[] { new XElement(Ns + "Number", InvalidCredentialsError), new XElement(Ns + "Message", "Invalid user name or password.") };
        }
    }
}
