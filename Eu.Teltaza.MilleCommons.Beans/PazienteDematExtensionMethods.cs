/*
 * Builds the XML text of a patient message from a Patient and the current IPractitioner. The three
 * public extension methods differ only in the strings they pass to one private builder: the name
 * of the sub-message element, the root element name (also repeated as the header msg text), and
 * the text of the Xmlns element. The builder fills a header with fixed sender and receiver values,
 * local timestamps and the practitioner's identity and ASL. It then fills a body with the
 * patient's personal, address, death, asl_appartenenza, asl_assistenza and anagraficobambino data,
 * and returns the document as a string.
 */
using System;
using System.Xml.Linq;
using Eu.Teltaza.Mille.LSTP.MW_PUBL_IMPEGNATIVA_OBJ_to_XML;

namespace Eu.Teltaza.MilleCommons.Beans
{
    public static class PazienteDematExtensionMethods
    {
        /// <summary>
        /// Produces a transaction root whose header holds a child named submessage, with Xmlns text
        /// Mw_Publ_Paziente. GetXmlMw_Publ_Paziente_TRUE differs only in naming that child
        /// submessage_paziente and writing the Xmlns text in lower case.
        /// </summary>
        [Obsolete("Use GetXmlMw_Publ_Paziente_TRUE() instead")]
        public static string GetXmlMw_Publ_Paziente
            (
                this Patient pazienteDemat,
                IPractitioner medicoCorrente
            )
        {
            return ToXml_Mw_Publ_Paziente(pazienteDemat, "submessage", "transaction", "Mw_Publ_Paziente", medicoCorrente);
        }

        /// <summary>
        /// Same root and body as the obsolete variant, but the header child is named
        /// submessage_paziente and the Xmlns text is mw_publ_paziente.
        /// </summary>
        public static string GetXmlMw_Publ_Paziente_TRUE
            (
                this Patient pazienteDemat,
                IPractitioner medicoCorrente
            )
        {
            return ToXml_Mw_Publ_Paziente(pazienteDemat, "submessage_paziente", "transaction", "mw_publ_paziente", medicoCorrente);
        }

        /// <summary>
        /// Uses transaction_anagrafica as both the root element name and the header msg text, with
        /// a submessage child and Xmlns text mw_Publ_Paziente. The body is identical to the other
        /// variants.
        /// </summary>
        public static string GetXmlMw_Anagrafica
            (
                this Patient pazienteDemat,
                IPractitioner medicoCorrente
            )
        {
            return ToXml_Mw_Publ_Paziente(pazienteDemat, "submessage", "transaction_anagrafica", "mw_Publ_Paziente", medicoCorrente);
        }

        /// <summary>
        /// Both paziente and medicoCorrente are dereferenced directly, so passing null for either
        /// throws NullReferenceException. NascitaComune, Domicilio, Residenza, AslAppartenenza,
        /// AslAssistenza and IdAnagraficoDiProgetto are reached through ?., so when they are null
        /// their elements are simply written empty. The xmlns argument becomes the text of an
        /// element named Xmlns, not an XML namespace, so every element stays in no namespace.
        /// </summary>
        private static string ToXml_Mw_Publ_Paziente (this Patient paziente, string SubMessage, string MsgType, string xmlns, IPractitioner medicoCorrente)
        {
            // Nesting follows the parentheses, not the indentation. luogo_di_nascita, domicilio
            // and residenza are children of anagrafica, while decesso, both asl blocks and
            // anagraficobambino are direct children of paziente. The submessage with Mittente and
            // the receiver sit inside header. sesso is empty when Sesso is null, M for
            // Sesso.Maschio and F for any other value. Dates use dd-MM-yyyy, so 5 March 1980
            // becomes 05-03-1980. operationTimeStamp and MTimestamp carry local time to the second
            // with no zone offset, and DateTime.Now is read separately for each timestamp.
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
                                    new XElement("codice_regionale", medicoCorrente.CodiceRegionale),
                                    new XElement("anagrafica",
                                        new XElement("cognome", medicoCorrente.Cognome),
                                        new XElement("nome", medicoCorrente.Nome),
                                        new XElement("codice_fiscale", medicoCorrente.CodiceFiscale)),
                                    new XElement("struttura",
                                        new XElement("asl",
                                            new XElement("codice_asl", medicoCorrente.CodiceAsl),
                                            new XElement("regione", medicoCorrente.CodiceRegione))))),
                            new XElement("receiver",
                                new XElement("name", "MILLE"),
                                new XElement("version", "1.0"))),
                        new XElement("body",
                                new XElement("paziente",
                                    new XAttribute("tipo", "PAZIENTE"),
                                    new XElement("codice_sanitario", paziente.CodiceSanitario),
                                    new XElement("assistito_ssn", paziente.AssistitoSsn),
                                    new XElement("anagrafica",
                                        new XElement("cognome", paziente.Cognome),
                                        new XElement("nome", paziente.Nome),
                                        new XElement("codice_fiscale", paziente.CodiceFiscale),
                                        new XElement("sesso", paziente.Sesso == null ? string.Empty : paziente.Sesso.Equals(Sesso.Maschio) ? "M" : "F"),
                                        new XElement("e-mail", paziente.Email),
                                        new XElement("cellulare", paziente.Cellulare),
                                        new XElement("telefono",
                                            new XElement("numero", paziente.Telefono)),
                                            new XElement("luogo_di_nascita",
                                                new XElement("data", paziente.NascitaData?.ToString("dd-MM-yyyy")),
                                                new XElement("localita", paziente.NascitaComune?.Nome),
                                                new XElement("cod_com", paziente.NascitaComune?.CodiceIstat),
                                                new XElement("prov", paziente.NascitaComune?.Provincia)),
                                    new XElement("domicilio",
                                        new XElement("indirizzo",
                                            new XElement("via", paziente.Domicilio?.Via),
                                            new XElement("nr", paziente.Domicilio?.Numero),
                                            new XElement("cap", paziente.Domicilio?.Cap),
                                            new XElement("localita", paziente.Domicilio?.Comune?.Nome),
                                            new XElement("cod_com", paziente.Domicilio?.Comune?.CodiceIstat),
                                            new XElement("regione", paziente.Domicilio?.Comune?.CodiceRegione),
                                            new XElement("prov", paziente.Domicilio?.Provincia))),
                                    new XElement("residenza",
                                        new XElement("indirizzo",
                                            new XElement("via", paziente.Residenza?.Via),
                                            new XElement("nr", paziente.Residenza?.Numero),
                                            new XElement("cap", paziente.Residenza?.Cap),
                                            new XElement("localita", paziente.Residenza?.Comune?.Nome),
                                            new XElement("cod_com", paziente.Residenza?.Comune?.CodiceIstat),
                                            new XElement("regione", paziente.Residenza?.Comune?.CodiceRegione),
                                            new XElement("prov", paziente.Residenza?.Provincia)))),
                                    new XElement("decesso",
                                         new XElement("data", paziente.DecessoData?.ToString("dd-MM-yyyy"))),
                                    new XElement("asl_appartenenza",
                                        new XElement("asl",
                                         new XElement("codice_asl", paziente.AslAppartenenza?.Codice),
                                         new XElement("regione", paziente.AslAppartenenza?.CodiceRegione),
                                         new XElement("prov", paziente.AslAppartenenza?.Provincia),
                                         new XElement("distretto", paziente.AslAppartenenza?.Distretto))),
                                    new XElement("asl_assistenza",
                                        new XElement("asl",
                                         new XElement("codice_asl", paziente.AslAssistenza?.Codice),
                                         new XElement("regione", paziente.AslAssistenza?.CodiceRegione),
                                         new XElement("prov", paziente.AslAssistenza?.Provincia),
                                         new XElement("distretto", paziente.AslAssistenza?.Distretto))),
                                    new XElement("anagraficobambino",
                                            new XElement("codice_provenienza", paziente.IdAnagraficoDiProgetto?.Key),
                                            new XElement("codice_anagra", paziente.IdAnagraficoDiProgetto?.Value)
                                    )))));

            // XDocument.ToString returns indented XML with no XML declaration. An element with
            // null content is written as a self-closed empty tag, while the empty sesso string
            // gives an open and close pair.
            return res.ToString();
        }
    }
}
