// Stand-in for the QUAREVIA authentication web service (SOAP 1.1, document/literal wrapped, namespace
// http://www.quarevia.com/Authentication), which can't be had. It listens on 127.0.0.1, gives each
// authenticated trader a security token (ROM number and session info), balances a known token over
// the data and metadata server addresses it is given, and ends the token at log out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace QuareviaServers
{
    public sealed class AuthService : IDisposable
    {
        public const string Namespace = "http://www.quarevia.com/Authentication";
        private static readonly XNamespace Ns = Namespace;
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<uint, string> _tokens = new Dictionary<uint, string>();
        private readonly string _dataServer;
        private readonly string _metadataServer;
        private uint _lastRomNumber;

        /// <summary>Listens on http://127.0.0.1:port/AuthService.asmx.</summary>
        public AuthService(int port, string dataServerAddress, string metadataServerAddress)
        {
            Url = "http://127.0.0.1:" + port + "/AuthService.asmx";
            _dataServer = dataServerAddress;
            _metadataServer = metadataServerAddress;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            new Thread(listen) { IsBackground = true, Name = "AuthService" }.Start();
        }

        public string Url { get; private set; }

        /// <summary>The traders holding a token now, by ROM number.</summary>
        public IDictionary<uint, string> LoggedIn
        {
            get { lock (_tokens) return new Dictionary<uint, string>(_tokens); }
        }

        private void listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => serve(context));
            }
        }

        private void serve(HttpListenerContext context)
        {
            using (HttpListenerResponse response = context.Response)
            {
                if (context.Request.HttpMethod != "POST")
                {
                    // No service description: the client then keeps to the first authenticate methods.
                    response.StatusCode = 404;
                    return;
                }
                XElement request;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    request = XDocument.Load(reader).Root.Element(Soap + "Body").Elements().First();
                }
                XElement result = answer(request.Name.LocalName, request);
                var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                    new XElement(Soap + "Body", new XElement(Ns + (request.Name.LocalName + "Response"), result)));
                byte[] body = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
                response.ContentType = "text/xml; charset=utf-8";
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
        }

        private XElement answer(string operation, XElement request)
        {
            XName resultName = Ns + (operation + "Result");
            switch (operation)
            {
                case "AuthenticateCqgt":
                case "AuthenticateCqgtExt":
                    return authenticate(resultName, (string)request.Element(Ns + "gwTraderName"), null);
                case "ReauthenticateCqgt":
                case "ReauthenticateCqgtExt":
                    return authenticate(resultName, (string)request.Element(Ns + "gwTraderName"), (uint?)request.Element(Ns + "previousRomNumber"));
                case "BalanceClient":
                    return balance(resultName, request);
                case "LogOut":
                    return new XElement(resultName, endToken(request.Element(Ns + "token")) ? "Success" : "NotAuthenticated");
                case "ReportClientActivity":
                    return new XElement(resultName, knownToken(request.Element(Ns + "token")) ? "Success" : "NotAuthenticated");
                case "GetVersion":
                    return new XElement(resultName, "1.0");
                default:
                    throw new InvalidOperationException("Unknown operation " + operation);
            }
        }

        private XElement authenticate(XName resultName, string traderName, uint? previousRomNumber)
        {
            if (string.IsNullOrEmpty(traderName))
            {
                return new XElement(resultName, new XElement(Ns + "RequestStatus", "NotAuthenticated"));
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
            return new XElement(resultName,
                new XElement(Ns + "Token",
                    new XElement(Ns + "SessionInfo", Convert.ToBase64String(sessionInfo)),
                    new XElement(Ns + "ClientRomNumber", romNumber)),
                new XElement(Ns + "RequestStatus", "Success"));
        }

        private XElement balance(XName resultName, XElement request)
        {
            if (!knownToken(request.Element(Ns + "token")))
            {
                return new XElement(resultName, new XElement(Ns + "RequestStatus", "NotAuthenticated"));
            }
            // ServiceTypes is a flags enum: DataServer = 1, MetadataServer = 2, written as names.
            string types = (string)request.Element(Ns + "type") ?? string.Empty;
            var servers = new XElement(Ns + "Servers");
            if (types.Contains("DataServer"))
            {
                servers.Add(server("DataServer", _dataServer));
            }
            if (types.Contains("MetadataServer"))
            {
                servers.Add(server("MetadataServer", _metadataServer));
            }
            return new XElement(resultName, servers, new XElement(Ns + "RequestStatus", "Success"));
        }

        private static XElement server(string type, string address)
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

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
