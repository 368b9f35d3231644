// Stand-in SISS gateway (Lombardia): answers each request with a SissResponse document computed from it.
using System;
using System.Net;
using System.Xml.Linq;

namespace StandIn
{
    public static class Siss
    {
        /// <summary>
        /// The request is an XML document named after the service (e.g. ICCE.inviaRicetta, ICCE.inviaRicettaBianca,
        /// ICCE.annullaRicetta, ICCE.recuperaPromemoria) with the patient's codiceFiscaleAssistito, the
        /// progressivoPrescrizione and the prestazione items.
        /// </summary>
        public static int Handle(HttpListenerRequest request, string body, out string contentType, out string answer)
        {
            contentType = "text/xml";
            XElement root;
            try { root = XElement.Parse(body); }
            catch (Exception ex)
            {
                answer = Fault("soap-env:Client", "richiesta non valida: " + ex.Message);
                return 200;
            }
            string service = root.Name.LocalName, cf = (string)root.Element("codiceFiscaleAssistito") ?? "", progressivo = (string)root.Element("progressivoPrescrizione") ?? "1";
            var response = new XElement("SissResponse");
            if (service.Contains("annulla"))
                response.Add(new XElement("rispostaRicettaAnnullata", new XElement("esitoServizio", "OK")));
            else if (service.Contains("Promemoria"))
                response.Add(new XElement("rispostaPromemoria", new XElement("esitoServizio", "OK"), new XElement("promemoriaRE", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("PROMEMORIA " + cf)))));
            else if (cf.Length != 16)
                response.Add(new XElement("esitoNegativo", new XElement("progressivoPrescrizione", progressivo), new XElement("listaEccezioni",
                    new XElement("eccezione", new XElement("codiceEccezione", "E001"), new XElement("descEccezione", "Codice fiscale assistito non valido"),
                        new XElement("nomeCampo", "codiceFiscaleAssistito"), new XElement("valoreCampo", cf)))));
            else
            {
                string code = Math.Abs((cf + progressivo).GetHashCode() % 100000000).ToString("D8");
                var items = root.Elements("prestazione");
                if (service.Contains("Bianca"))
                    response.Add(new XElement("rispostaRicetta", new XElement("esitoServizio", "OK"), new XElement("progressivoPrescrizione", progressivo),
                        new XElement("nrbe", "1900B" + code), new XElement("pinNrbe", code.Substring(4))));
                else
                {
                    bool red = !System.Linq.Enumerable.Any(items);
                    var answerNode = new XElement("rispostaRicettaPrescrittore", new XElement("esitoServizio", "OK"), new XElement("progressivoPrescrizione", progressivo),
                        new XElement("identificativoUnivoco", "IUP" + code));
                    if (red)
                        answerNode.Add(new XElement("motivazioniDowngradeRE", new XElement("motivazione", new XElement("descrizioneMotivazione", "Nessuna prestazione dematerializzabile"), new XElement("nomeCampoDowngradeRE", "prestazione"))));
                    else
                        answerNode.Add(new XElement("numeroRicettaElettronica", "0300A" + code), new XElement("codiceAutenticazioneMEF", code.Substring(2)));
                    response.Add(answerNode);
                }
                foreach (var item in items)
                    if (string.IsNullOrEmpty((string)item.Element("quantita")))
                        response.Add(new XElement("listaWarning", new XElement("warning", new XElement("codiceWarning", "W010"), new XElement("descWarning", "Quantità non indicata, assunta 1"), new XElement("nomeCampo", "quantita"))));
            }
            answer = response.ToString();
            return 200;
        }

        private static string Fault(string code, string text)
        {
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            return new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap-env", soap), new XElement(soap + "Body",
                new XElement(soap + "Fault", new XElement("faultcode", code), new XElement("faultstring", text)))).ToString();
        }
    }
}
