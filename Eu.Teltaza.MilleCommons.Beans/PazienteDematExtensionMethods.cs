using System;
using System.Xml.Linq;
using Eu.Teltaza.Mille.LSTP.MW_PUBL_IMPEGNATIVA_OBJ_to_XML;

namespace Eu.Teltaza.MilleCommons.Beans
{
    public static class PazienteDematExtensionMethods
    {
        [Obsolete("Use GetXmlMw_Publ_Paziente_TRUE() instead")]
        public static string GetXmlMw_Publ_Paziente
            (
                this Patient pazienteDemat,
                IPractitioner medicoCorrente
            )
        {
            return ToXml_Mw_Publ_Paziente(pazienteDemat, "submessage", "transaction", "Mw_Publ_Paziente", medicoCorrente);
        }

        public static string GetXmlMw_Publ_Paziente_TRUE
            (
                this Patient pazienteDemat,
                IPractitioner medicoCorrente
            )
        {
            return ToXml_Mw_Publ_Paziente(pazienteDemat, "submessage_paziente", "transaction", "mw_publ_paziente", medicoCorrente);
        }

        public static string GetXmlMw_Anagrafica
            (
                this Patient pazienteDemat,
                IPractitioner medicoCorrente
            )
        {
            return ToXml_Mw_Publ_Paziente(pazienteDemat, "submessage", "transaction_anagrafica", "mw_Publ_Paziente", medicoCorrente);
        }

        private static string ToXml_Mw_Publ_Paziente (this Patient e, string SubMessage, string MsgType, string xmlns, IPractitioner UA)
        {
            var res =
                new XDocument(
                    new XElement(MsgType,
                        new XElement("header",
                            new XElement("sender", "MOBILE"),
                            new XElement("msg", MsgType), // Tipo messaggio da mandare a Mille
                            new XElement("Xmlns", xmlns),
                            new XElement("msgTimeStamp", DateTime.Now.ToString("dd-MM-yyyy")),
                            new XElement("operationTimeStamp", DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss")),
                            new XElement("PTimestamp", DateTime.Now.ToString("dd-MM-yyyy")),
                            new XElement("MTimestamp", DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss")),
                            new XElement(SubMessage,
                                new XElement("Mittente",
                                    new XElement("codice_regionale", UA.CodiceRegionale),
                                    new XElement("anagrafica",
                                        new XElement("cognome", UA.Cognome),
                                        new XElement("nome", UA.Nome),
                                        new XElement("codice_fiscale", UA.CodiceFiscale)),
                                    new XElement("struttura",
                                        new XElement("asl",
                                            new XElement("codice_asl", UA.CodiceAsl),
                                            new XElement("regione", UA.CodiceRegione))))),
                            new XElement("receiver",
                                new XElement("name", "MILLE"),
                                new XElement("version", "1.0"))),
                        new XElement("body",
                                new XElement("paziente",
                                    new XAttribute("tipo", "PAZIENTE"),
                                    new XElement("codice_sanitario", e.CodiceSanitario),
                                    new XElement("assistito_ssn", e.AssistitoSsn),
                                    new XElement("anagrafica",
                                        new XElement("cognome", e.Cognome),
                                        new XElement("nome", e.Nome),
                                        new XElement("codice_fiscale", e.CodiceFiscale),
                                        new XElement("sesso", e.Sesso == null ? string.Empty : e.Sesso.Equals(Sesso.Maschio) ? "M" : "F"),
                                        new XElement("e-mail", e.Email),
                                        new XElement("cellulare", e.Cellulare),
                                        new XElement("telefono",
                                            new XElement("numero", e.Telefono)),
                                            new XElement("luogo_di_nascita",
                                                new XElement("data", e.NascitaData?.ToString("dd-MM-yyyy")),
                                                new XElement("localita", e.NascitaComune?.Nome),
                                                new XElement("cod_com", e.NascitaComune?.CodiceIstat),
                                                new XElement("prov", e.NascitaComune?.Provincia)),
                                    new XElement("domicilio",
                                        new XElement("indirizzo",
                                            new XElement("via", e.Domicilio?.Via),
                                            new XElement("nr", e.Domicilio?.Numero),
                                            new XElement("cap", e.Domicilio?.Cap),
                                            new XElement("localita", e.Domicilio?.Comune?.Nome),
                                            new XElement("cod_com", e.Domicilio?.Comune?.CodiceIstat),
                                            new XElement("regione", e.Domicilio?.Comune?.CodiceRegione),
                                            new XElement("prov", e.Domicilio?.Provincia))),
                                    new XElement("residenza",
                                        new XElement("indirizzo",
                                            new XElement("via", e.Residenza?.Via),
                                            new XElement("nr", e.Residenza?.Numero),
                                            new XElement("cap", e.Residenza?.Cap),
                                            new XElement("localita", e.Residenza?.Comune?.Nome),
                                            new XElement("cod_com", e.Residenza?.Comune?.CodiceIstat),
                                            new XElement("regione", e.Residenza?.Comune?.CodiceRegione),
                                            new XElement("prov", e.Residenza?.Provincia)))),
                                    new XElement("decesso",
                                         new XElement("data", e.DecessoData?.ToString("dd-MM-yyyy"))),
                                    new XElement("asl_appartenenza",
                                        new XElement("asl",
                                         new XElement("codice_asl", e.AslAppartenenza?.Codice),
                                         new XElement("regione", e.AslAppartenenza?.CodiceRegione),
                                         new XElement("prov", e.AslAppartenenza?.Provincia),
                                         new XElement("distretto", e.AslAppartenenza?.Distretto))),
                                    new XElement("asl_assistenza",
                                        new XElement("asl",
                                         new XElement("codice_asl", e.AslAssistenza?.Codice),
                                         new XElement("regione", e.AslAssistenza?.CodiceRegione),
                                         new XElement("prov", e.AslAssistenza?.Provincia),
                                         new XElement("distretto", e.AslAssistenza?.Distretto))),
                                    new XElement("anagraficobambino",
                                            new XElement("codice_provenienza", e.IdAnagraficoDiProgetto?.Key),
                                            new XElement("codice_anagra", e.IdAnagraficoDiProgetto?.Value)
                                    )))));

            return res.ToString();
        }
    }
}
