// Stand-in MEF/SOGEI web services (SOAP 1.1): patient list and income exemptions of the doctor who signs in
// with HTTP Basic, and the demat services (MefDemat.cs); the users, PINs, patients and exemptions come from the
// stand-in's data file.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;

namespace StandIn
{
    public partial class MefServer
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private readonly XElement data;
        private readonly RSACryptoServiceProvider sogeiKey;

        public MefServer(string dataFile, string sogeiPfx)
        {
            data = XElement.Load(dataFile);
            sogeiKey = (RSACryptoServiceProvider)new X509Certificate2(sogeiPfx, string.Empty, X509KeyStorageFlags.Exportable).PrivateKey;
        }

        /// <summary> Text encrypted with the SOGEI certificate's public key </summary>
        public string Decrypt(string base64)
        {
            try { return Encoding.UTF8.GetString(sogeiKey.Decrypt(Convert.FromBase64String(base64 ?? string.Empty), false)); }
            catch (Exception) { return null; }
        }

        public int Handle(HttpListenerRequest request, string body, out string contentType, out string answer)
        {
            contentType = "text/xml";
            var user = SignedIn(request);
            if (user == null)
            {
                // The 401 goes back without a WWW-Authenticate header, which HTTP requires on
                // every 401 response.
                answer = "Unauthorized";
                return 401;
            }
            var operation = XElement.Parse(body).Element(Soap + "Body").Elements().First();
            string state = (string)user.Attribute("stato");
            XElement result = state != null ? null : Answer(user, operation);
            answer = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body",
                result ?? new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", state ?? "Operazione non supportata: " + operation.Name.LocalName)))).ToString();
            return result == null ? 500 : 200;
        }

        private XElement SignedIn(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"] ?? string.Empty;
            if (!header.StartsWith("Basic "))
                return null;
            string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2);
            return data.Elements("User").FirstOrDefault(u => (string)u.Attribute("username") == pair[0] && pair.Length == 2 && (string)u.Attribute("password") == pair[1]);
        }

        private static XElement Fields(string name, XElement source) =>
            new XElement(name, source.Attributes().Select(a => new XElement(a.Name.LocalName, a.Value)));

        private static XElement Response(XElement operation, string returnName, params object[] content) =>
            new XElement(operation.Name + "Response", new XElement(returnName, content));

        private XElement Answer(XElement user, XElement operation)
        {
            switch (operation.Name.LocalName)
            {
                case "visualizzaElencoAssistiti":
                    var request = operation.Elements().First();
                    if (Decrypt((string)request.Element("pinCodeIn")) != (string)user.Attribute("pin"))
                        return Response(operation, "visualizzaElencoAssistitiReturn", new XElement("listaMessaggi", new XElement("item",
                            new XElement("codiceMessaggio", "E03"), new XElement("descrizioneMessaggio", "Credenziali invalide: PIN errato"))));
                    return Response(operation, "visualizzaElencoAssistitiReturn",
                        new XElement("arrayRecordAssistitiOut", user.Elements("Patient").Select(p => Fields("item", p))),
                        new XElement("listaMessaggi", new XElement("item", new XElement("codiceMessaggio", "0000"), new XElement("descrizioneMessaggio", "Elaborazione terminata correttamente"))));
                case "listaEsentiPerReddito":
                    var exemptions = user.Elements("Exemption").ToList();
                    return Response(operation, "listaEsentiPerRedditoReturn",
                        new XElement("codiceErrore", exemptions.Any() ? "0" : "1"),
                        new XElement("descrizioneErrore", exemptions.Any() ? "Nessun errore" : "Nessun esente trovato"),
                        new XElement("assistitiEsenti", exemptions.Select(e => Fields("item", e))));
                default:
                    return Demat(user, operation);
            }
        }
    }
}
