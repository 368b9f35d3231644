// Stand-in MEF demat services: the two sends assign NRE (with authentication code), or NRBE and PIN, computed from
// the request and kept in memory; the two cancellations accept what the same doctor issued and refuse the rest.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace StandIn
{
    public partial class MefServer
    {
        private class Issued
        {
            public string Doctor, Patient;
            public bool Cancelled;
        }

        private readonly Dictionary<string, Issued> issued = new Dictionary<string, Issued>();
        private int lastNumber;

        /// <summary> A number of that many digits computed from the text </summary>
        internal static string Digits(string text, int digits) =>
            (text.Aggregate(17L, (hash, c) => (hash * 31 + c) % 1000000007) % (long)System.Math.Pow(10, digits)).ToString("D" + digits);

        private XElement Demat(XElement user, XElement operation)
        {
            string name = operation.Name.LocalName, doctor = (string)user.Attribute("codiceFiscale");
            bool white = name.EndsWith("RicettaBianca");
            var request = operation.Elements().First();
            var errors = new List<XElement>();
            void Error(string code, string text, string type = "E") =>
                errors.Add(new XElement("Errore", new XElement("codEsito", code), new XElement("esito", text), new XElement("tipoErrore", type)));
            if (Decrypt((string)request.Element("pinCode")) != (string)user.Attribute("pin"))
                Error("E001", "PIN del medico non valido");

            lock (issued)
            {
                if (name.StartsWith("invioPrescritto"))
                {
                    string signer = string.IsNullOrEmpty((string)request.Element("cfMedico2")) ? (string)request.Element("cfMedico1") : (string)request.Element("cfMedico2");
                    string patient = Decrypt((string)request.Element("codiceAss"));
                    var items = request.Element("ElencoDettagliPrescrizioni")?.Elements().ToList() ?? new List<XElement>();
                    if (signer != doctor)
                        Error("E002", "Codice fiscale non corrispondente alle credenziali");
                    if (patient == null || patient.Length != 16)
                        Error("E003", "Codice fiscale dell'assistito (codiceAss) non valido");
                    if (items.Count == 0)
                        Error("E004", "Nessuna prescrizione");
                    foreach (var item in items.Where(i => string.IsNullOrEmpty((string)i.Element("quantita")) || (string)i.Element("quantita") == "0"))
                        Error("W001", "Quantità non indicata per " + (string)item.Element("codProdPrest") + ": assunta 1", "W");
                    bool refused = errors.Any(e => (string)e.Element("tipoErrore") == "E");
                    string code = string.Empty;
                    if (!refused)
                    {
                        code = white ? "1900B" + (++lastNumber).ToString("D10") : ((string)request.Element("codRegione") ?? string.Empty).PadLeft(3, '0') + "0A" + (++lastNumber).ToString("D10");
                        issued[code] = new Issued { Doctor = doctor, Patient = patient };
                    }
                    return Response(operation, white ? "InvioPrescrittoRicettaBiancaRicevuta" : "InvioPrescrittoRicevuta",
                        new XElement(white ? "nrbe" : "nre", code),
                        refused ? null : new XElement(white ? "pinNrbe" : "codAutenticazione", Digits(code + patient, 6)),
                        new XElement("codEsitoInserimento", refused ? "9999" : errors.Any() ? "0001" : "0000"),
                        new XElement("elencoErrori", errors));
                }
                if (name.StartsWith("annullaPrescritto"))
                {
                    string code = (string)request.Element(white ? "nrbe" : "nre") ?? string.Empty;
                    if (!issued.TryGetValue(code, out var prescription))
                        Error("E010", "Ricetta " + code + " inesistente");
                    else if (prescription.Doctor != doctor || (string)request.Element("cfMedico") != doctor)
                        Error("E011", "Ricetta " + code + " emessa da un altro medico");
                    else if (white && prescription.Patient != (string)request.Element("codicePaziente"))
                        Error("E012", "Codice fiscale del paziente non corrispondente");
                    else if (prescription.Cancelled)
                        Error("E013", "Ricetta " + code + " già annullata");
                    if (errors.Count == 0)
                        prescription.Cancelled = true;
                    return Response(operation, white ? "AnnullaPrescrittoRicettaBiancaRicevuta" : "AnnullaPrescrittoRicevuta",
                        new XElement(white ? "nrbe" : "nre", code),
                        new XElement("codEsitoAnnullamento", errors.Count == 0 ? "0000" : "9999"),
                        new XElement("elencoErrori", errors));
                }
            }
            return null;
        }
    }
}
