// Stand-in support: the SOAP 1.1 (document/literal, wrapped) listener on 127.0.0.1 that the web service
// stand-ins of this folder answer through; a GET gets the service description.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace QuareviaServers
{
    public abstract class SoapService : IDisposable
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private readonly HttpListener _listener = new HttpListener();
        protected readonly XNamespace Ns;

        protected SoapService(int port, string path, string serviceNamespace)
        {
            Ns = serviceNamespace;
            Url = "http://127.0.0.1:" + port + "/" + path;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            new Thread(listen) { IsBackground = true, Name = GetType().Name }.Start();
        }

        public string Url { get; private set; }

        /// <summary>The content of the operation's result element, or null to leave it out.</summary>
        protected abstract object Answer(string operation, XElement request);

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
                // Each call gets its own connection: a client's pooled one could otherwise outlive
                // this service and reach a later one on the same port.
                response.KeepAlive = false;
                if (context.Request.HttpMethod != "POST")
                {
                    // ?WSDL: the service description (the operations this stand-in answers); otherwise
                    // the discovery document that points a proxy at it and at this address.
                    bool wsdl = context.Request.Url.Query.IndexOf("wsdl", StringComparison.OrdinalIgnoreCase) >= 0;
                    // A GET without ?wsdl gets the discovery document here, where an ASP.NET .asmx
                    // service answers a plain GET with an HTML help page and gives the discovery
                    // document only for ?disco.
                    write(response, wsdl ? ServiceDescription() : DiscoveryDocument());
                    return;
                }
                XElement request;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    request = XDocument.Load(reader).Root.Element(Soap + "Body").Elements().First();
                }
                string operation = request.Name.LocalName;
                object result = Answer(operation, request);
                var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                    new XElement(Soap + "Body", new XElement(Ns + (operation + "Response"),
                        result == null ? null : new XElement(Ns + (operation + "Result"), result))));
                write(response, envelope);
            }
        }

        private static void write(HttpListenerResponse response, XElement content)
        {
            byte[] body = Encoding.UTF8.GetBytes(content.ToString(SaveOptions.DisableFormatting));
            response.ContentType = "text/xml; charset=utf-8";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        /// <summary>Binding name and operations of the service description.</summary>
        protected abstract string BindingName { get; }

        protected abstract string[] Operations { get; }

        private XElement DiscoveryDocument()
        {
            XNamespace disco = "http://schemas.xmlsoap.org/disco/";
            XNamespace scl = "http://schemas.xmlsoap.org/disco/scl/";
            XNamespace soap = "http://schemas.xmlsoap.org/disco/soap/";
            return new XElement(disco + "discovery",
                new XElement(scl + "contractRef", new XAttribute("ref", Url + "?wsdl"), new XAttribute("docRef", Url)),
                new XElement(soap + "soap", new XAttribute("address", Url), new XAttribute(XNamespace.Xmlns + "q1", Ns.NamespaceName),
                    new XAttribute("binding", "q1:" + BindingName)));
        }

        /// <summary>
        /// The description names only the operations and their SOAP actions, with no types,
        /// messages or schema, where the WSDL of an ASP.NET .asmx service also describes each
        /// request and response.
        /// </summary>
        private XElement ServiceDescription()
        {
            XNamespace wsdl = "http://schemas.xmlsoap.org/wsdl/";
            XNamespace soap = "http://schemas.xmlsoap.org/wsdl/soap/";
            XNamespace tns = Ns;
            return new XElement(wsdl + "definitions", new XAttribute("targetNamespace", Ns.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "tns", Ns.NamespaceName), new XAttribute(XNamespace.Xmlns + "soap", soap.NamespaceName),
                new XElement(wsdl + "portType", new XAttribute("name", BindingName),
                    Operations.Select(o => new XElement(wsdl + "operation", new XAttribute("name", o)))),
                new XElement(wsdl + "binding", new XAttribute("name", BindingName), new XAttribute("type", "tns:" + BindingName),
                    new XElement(soap + "binding", new XAttribute("transport", "http://schemas.xmlsoap.org/soap/http")),
                    Operations.Select(o => new XElement(wsdl + "operation", new XAttribute("name", o),
                        new XElement(soap + "operation", new XAttribute("soapAction", Ns.NamespaceName.TrimEnd('/') + "/" + o), new XAttribute("style", "document"))))),
                new XElement(wsdl + "service", new XAttribute("name", BindingName.Replace("Soap", string.Empty)),
                    new XElement(wsdl + "port", new XAttribute("name", BindingName), new XAttribute("binding", "tns:" + BindingName),
                        new XElement(soap + "address", new XAttribute("location", Url)))));
        }

        /// <summary>A child element of the request, by its parameter name.</summary>
        protected string Parameter(XElement request, string name)
        {
            return (string)request.Element(Ns + name);
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
