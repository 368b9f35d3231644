// Stand-in SISS gateway (Lombardia): answers each request with a SissResponse document computed from it and from
// what it issued, which it keeps in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace StandIn
{
    public static class Siss
    {
        /// <summary> NRE or NRBE issued, with the patient's fiscal code </summary>
        private static readonly Dictionary<string, string> issued = new Dictionary<string, string>();
        private static readonly HashSet<string> cancelled = new HashSet<string>();
        private static int lastNumber;

        /// <summary>
        /// The request is an XML document named after the service (e.g. ICCE.inviaRicetta, ICCE.inviaRicettaBianca,
        /// ICCE.annullaRicetta, ICCE.recuperaPromemoria) with the patient's codiceFiscaleAssistito, the
        /// progressivoPrescrizione and the prestazione items; a cancellation or a reminder names the
        /// numeroRicettaElettronica (or the nrbe) that was issued.
        /// </summary>
        public static int Handle(HttpListenerRequest request, string body, out string contentType, out string answer)
        {
            contentType = "text/xml";
            XElement root;
            try { root = XElement.Parse(body); }
            catch (Exception ex)
            {
                answer = Fault("soap-env:Client", "richiesta non valida: " + ex.Message);
                // The SOAP fault goes back with status 200, while SOAP 1.1 over HTTP sends a fault
                // with status 500.
                return 200;
            }
            string service = root.Name.LocalName, cf = (string)root.Element("codiceFiscaleAssistito") ?? "", progressivo = (string)root.Element("progressivoPrescrizione") ?? "1";
            string number = (string)root.Element("numeroRicettaElettronica") ?? (string)root.Element("nrbe") ?? "";
            var response = new XElement("SissResponse");
            void Negative(string code, string text, string field, string value) =>
                response.Add(new XElement("esitoNegativo", new XElement("progressivoPrescrizione", progressivo), new XElement("listaEccezioni",
                    new XElement("eccezione", new XElement("codiceEccezione", code), new XElement("descEccezione", text),
                        new XElement("nomeCampo", field), new XElement("valoreCampo", value)))));
            bool cancellation = service.Contains("annulla");
            lock (issued)
            {
                if (cancellation || service.Contains("Promemoria"))
                {
                    if (!issued.TryGetValue(number, out string patient))
                        Negative("E010", "Ricetta " + number + " inesistente", "numeroRicettaElettronica", number);
                    else if (cancellation && !cancelled.Add(number))
                        Negative("E013", "Ricetta " + number + " già annullata", "numeroRicettaElettronica", number);
                    else if (cancellation)
                        response.Add(new XElement("rispostaRicettaAnnullata", new XElement("esitoServizio", "OK")));
                    else if (patient != cf)
                        Negative("E012", "Codice fiscale assistito non corrispondente", "codiceFiscaleAssistito", cf);
                    else
                        response.Add(new XElement("rispostaPromemoria", new XElement("esitoServizio", "OK"), new XElement("promemoriaRE", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("PROMEMORIA " + number + " " + cf)))));
                }
                else if (cf.Length != 16)
                    Negative("E001", "Codice fiscale assistito non valido", "codiceFiscaleAssistito", cf);
                else
                {
                    string code = (++lastNumber).ToString("D10");
                    var items = root.Elements("prestazione").ToList();
                    if (service.Contains("Bianca"))
                    {
                        issued["1900B" + code] = cf;
                        response.Add(new XElement("rispostaRicetta", new XElement("esitoServizio", "OK"), new XElement("progressivoPrescrizione", progressivo),
                            new XElement("nrbe", "1900B" + code), new XElement("pinNrbe", MefServer.Digits(code + cf, 4))));
                    }
                    else
                    {
                        var answerNode = new XElement("rispostaRicettaPrescrittore", new XElement("esitoServizio", "OK"), new XElement("progressivoPrescrizione", progressivo),
                            new XElement("identificativoUnivoco", "IUP" + code));
                        if (items.Count == 0)
                            answerNode.Add(new XElement("motivazioniDowngradeRE", new XElement("motivazione", new XElement("descrizioneMotivazione", "Nessuna prestazione dematerializzabile"), new XElement("nomeCampoDowngradeRE", "prestazione"))));
                        else
                        {
                            issued["0300A" + code] = cf;
                            answerNode.Add(new XElement("numeroRicettaElettronica", "0300A" + code), new XElement("codiceAutenticazioneMEF", MefServer.Digits(code + cf, 6)));
                        }
                        response.Add(answerNode);
                    }
                    var warnings = items.Where(item => string.IsNullOrEmpty((string)item.Element("quantita")))
                        .Select(item => new XElement("warning", new XElement("codiceWarning", "W010"), new XElement("descWarning", "Quantità non indicata, assunta 1"), new XElement("nomeCampo", "quantita"))).ToList();
                    if (warnings.Count > 0)
                        response.Add(new XElement("listaWarning", warnings));
                }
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
