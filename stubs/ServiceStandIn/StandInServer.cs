// Stand-in for the outside web services that UnifiedGUI calls (VE Drive, SharePoint-style
// Authentication, PDM-Exchange, DordeRio conversion service). One HttpListener on 127.0.0.1
// answers SOAP 1.1 for all four, working on the files of a data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace ServiceStandIn
{
    /// <summary>
    /// The listener and the SOAP plumbing. Requests are routed by the last part of the URL path:
    /// "sharepointtestservice.asmx" (VE Drive), "Authentication.asmx", "pdmexchange-asmx.asmx"
    /// and "*.svc" (DordeRio conversion service); "/pdmexchange/..." are the pages of the shape-search hits.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        public const int DefaultPort = 8731;

        private readonly HttpListener _listener = new HttpListener();
        private readonly VEDriveStandIn _veDrive;
        private readonly PDMExchangeStandIn _pdmExchange;
        private readonly DordeRioStandIn _dordeRio;

        private StandInServer(int port, string dataFolder, string launcher)
        {
            Port = port;
            DataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(DataFolder);
            _veDrive = new VEDriveStandIn(this);
            _pdmExchange = new PDMExchangeStandIn(this);
            _dordeRio = new DordeRioStandIn(this, launcher);
        }

        public int Port { get; private set; }
        public string DataFolder { get; private set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }
        public string VEDriveUrl { get { return BaseUrl + "_layouts/sharepointtestservice.asmx"; } }
        public string AuthenticationUrl { get { return BaseUrl + "sites/PDMExchange/_vti_bin/Authentication.asmx"; } }
        public string PDMExchangeUrl { get { return BaseUrl + "sites/PDMExchange/_vti_bin/pdmexchange-asmx.asmx"; } }
        public string DordeRioUrl { get { return BaseUrl + "DordeRio/ConversionService.svc"; } }

        /// <summary>
        /// Starts listening on 127.0.0.1. Port 0 picks a free port (see <see cref="Port"/>).
        /// launcher, when given, converts the Publish jobs in place of cad_run.cmd beside the server.
        /// </summary>
        public static StandInServer Start(int port, string dataFolder, string launcher = null)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var server = new StandInServer(port, dataFolder, launcher);
            server._listener.Prefixes.Add(server.BaseUrl);
            // On Windows the VE Drive client signs in with real Windows (Negotiate) credentials,
            // which the listener checks itself; elsewhere it sends NegotiateClientStandIn's token.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                server._listener.AuthenticationSchemeSelectorDelegate = request =>
                    request.Url.AbsolutePath.EndsWith("sharepointtestservice.asmx", StringComparison.OrdinalIgnoreCase)
                        ? AuthenticationSchemes.Negotiate : AuthenticationSchemes.Anonymous;
            server._listener.Start();
            new Thread(server.Listen) { IsBackground = true, Name = "ServiceStandIn" }.Start();
            return server;
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                var call = SoapCall.Read(context);
                string path = context.Request.Url.AbsolutePath;
                string service = path.Substring(path.LastIndexOf('/') + 1).ToLowerInvariant();
                try
                {
                    if (path.StartsWith("/pdmexchange/"))
                        _pdmExchange.HandlePage(call, path.Split('/'));
                    else if (call.Operation == null)
                        call.Fault("No SOAP body");
                    else if (service == "sharepointtestservice.asmx")
                        _veDrive.Handle(call);
                    else if (service == "authentication.asmx")
                        _pdmExchange.HandleAuthentication(call);
                    else if (service == "pdmexchange-asmx.asmx")
                        _pdmExchange.Handle(call);
                    else if (service.EndsWith(".svc"))
                        _dordeRio.Handle(call);
                    else
                        call.Status(404);
                }
                catch (Exception ex)
                {
                    call.Fault(ex.Message);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("ServiceStandIn: " + ex);
            }
            finally
            {
                try { context.Response.Close(); } catch { }
            }
        }

        #region Users

        /// <summary>
        /// Checks a name and password against users.txt in the data folder ("name:password" a line).
        /// </summary>
        public bool IsUser(string name, string password)
        {
            string file = Path.Combine(DataFolder, "users.txt");
            if (name == null || password == null || !File.Exists(file))
                return false;
            foreach (string line in File.ReadAllLines(file))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && !line.StartsWith("#")
                    && string.Equals(line.Substring(0, colon).Trim(), name, StringComparison.OrdinalIgnoreCase)
                    && line.Substring(colon + 1) == password)
                    return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// The file name part of a name the client sends, which may be a Windows path.
        /// </summary>
        public static string FileName(string name)
        {
            return Path.GetFileName((name ?? "").Replace('\\', '/'));
        }
    }

    /// <summary>
    /// One SOAP 1.1 request (document/literal, wrapped) and the means to answer it.
    /// </summary>
    internal sealed class SoapCall
    {
        public const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        public const string XsiNs = "http://www.w3.org/2001/XMLSchema-instance";

        private HttpListenerContext _context;
        private bool _answered;

        public string Operation { get; private set; }
        public XmlElement Body { get; private set; }
        public HttpListenerRequest Request { get { return _context.Request; } }
        public HttpListenerResponse Response { get { return _context.Response; } }
        public System.Security.Principal.IPrincipal User { get { return _context.User; } }

        public static SoapCall Read(HttpListenerContext context)
        {
            var call = new SoapCall { _context = context };
            // The body is read in full before any answer (a 401 included), so the connection stays usable.
            string text;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                text = reader.ReadToEnd();
            if (text.Length > 0)
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.LoadXml(text);
                var ns = new XmlNamespaceManager(doc.NameTable);
                ns.AddNamespace("s", SoapNs);
                var body = doc.SelectSingleNode("/s:Envelope/s:Body", ns);
                if (body != null)
                {
                    foreach (XmlNode node in body.ChildNodes)
                    {
                        if (node is XmlElement)
                        {
                            call.Body = (XmlElement)node;
                            // The operation is taken from the first element inside the SOAP Body,
                            // and the SOAPAction header is never read. ASP.NET ASMX and WCF
                            // services, by contrast, dispatch by default on SOAPAction (or the
                            // addressing Action), so a request whose header and body disagree is
                            // routed differently here.
                            call.Operation = node.LocalName;
                            break;
                        }
                    }
                }
            }
            return call;
        }

        #region Parameters

        public XmlElement Element(string name, XmlElement parent = null)
        {
            foreach (XmlNode node in (parent ?? Body).ChildNodes)
            {
                if (node is XmlElement && node.LocalName == name)
                    return (XmlElement)node;
            }
            return null;
        }

        public string Text(string name, XmlElement parent = null)
        {
            var element = Element(name, parent);
            if (element == null || element.GetAttribute("nil", XsiNs) == "true")
                return null;
            return element.InnerText;
        }

        public int Int(string name) { return XmlConvert.ToInt32(Text(name)); }

        public bool Bool(string name) { return XmlConvert.ToBoolean(Text(name)); }

        public byte[] Bytes(string name, XmlElement parent = null)
        {
            string text = Text(name, parent);
            return text == null ? null : Convert.FromBase64String(text);
        }

        public string Cookie(string name)
        {
            var cookie = Request.Cookies[name];
            return cookie == null ? null : cookie.Value;
        }

        #endregion

        #region Answers

        /// <summary>
        /// Answers &lt;OpResponse xmlns=ns&gt;&lt;OpResult&gt;value&lt;/OpResult&gt;&lt;/OpResponse&gt;;
        /// a null value leaves the result element out (void operations and null results).
        /// </summary>
        public void Reply(string ns, object value)
        {
            Reply(ns, value == null ? (Action<XmlWriter>)null : w => WriteValue(w, value));
        }

        public void Reply(string ns, Action<XmlWriter> writeResult)
        {
            Write(200, w =>
            {
                w.WriteStartElement(Operation + "Response", ns);
                if (writeResult != null)
                {
                    w.WriteStartElement(Operation + "Result", ns);
                    writeResult(w);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            });
        }

        public static void WriteValue(XmlWriter w, object value)
        {
            if (value is IXmlSerializable)
                ((IXmlSerializable)value).WriteXml(w); // DataSet / DataTable: schema + diffgram
            else if (value is byte[])
                w.WriteBase64((byte[])value, 0, ((byte[])value).Length);
            else if (value is bool)
                w.WriteString(XmlConvert.ToString((bool)value));
            else if (value is DateTime)
                w.WriteString(XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind));
            else
                w.WriteString(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }

        public void Fault(string message)
        {
            Write(500, w =>
            {
                w.WriteStartElement("s", "Fault", SoapNs);
                // Every fault this stub sends uses the s:Server code, including those for a
                // missing body or an unknown operation. ASMX services report a malformed or
                // unrecognized request with soap:Client.
                w.WriteElementString("faultcode", "s:Server");
                w.WriteElementString("faultstring", message);
                w.WriteEndElement();
            });
        }

        public void Status(int code, string challenge = null)
        {
            if (_answered) return;
            _answered = true;
            Response.StatusCode = code;
            if (challenge != null)
                Response.AddHeader("WWW-Authenticate", challenge);
            Response.ContentLength64 = 0;
        }

        private void Write(int status, Action<XmlWriter> writeBody)
        {
            var buffer = new MemoryStream();
            using (var w = XmlWriter.Create(buffer, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartElement("s", "Envelope", SoapNs);
                w.WriteAttributeString("xmlns", "xsi", null, XsiNs);
                w.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
                w.WriteStartElement("s", "Body", SoapNs);
                writeBody(w);
                w.WriteEndElement();
                w.WriteEndElement();
            }
            Send(status, "text/xml; charset=utf-8", buffer.ToArray());
        }

        public void Send(int status, string contentType, byte[] bytes)
        {
            if (_answered) return;
            _answered = true;
            Response.StatusCode = status;
            Response.ContentType = contentType;
            Response.ContentLength64 = bytes.Length;
            Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        #endregion
    }
}
