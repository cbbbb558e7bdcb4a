// Stand-in support: the SOAP 1.1 (document/literal, wrapped) listener on 127.0.0.1 that the web service
// stand-ins of this folder answer through. A GET (service description) gets 404.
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
                if (context.Request.HttpMethod != "POST")
                {
                    response.StatusCode = 404;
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
                byte[] body = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
                response.ContentType = "text/xml; charset=utf-8";
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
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
