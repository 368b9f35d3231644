/*
 * Turns a prescription and a patient into one XML string in the PUBL_IMPEGNATIVA layout. The
 * prescription is XML-serialized, parsed, run through a stylesheet, and parsed again. Patient
 * details are then added as an NSP_DETAGGI block right after the first DATI element. Empty
 * elements are pruned, and the document is written out through a UTF-8 writer. One XDocument
 * variable carries the data through these stages in order, and each stage hands any exception
 * straight back to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml;
using System.Xml.Schema;
using Eu.Teltaza.Mille.LSTP.MW_PUBL_IMPEGNATIVA_OBJ_to_XML;




namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Estensione della definizione della classe Prescrizione Demat per aggiungere la gestione serializzazione XML.
    /// </summary>
    public static class PrescriptionDematDataExtensionMethods
    {


        /// <summary>
        /// Metodo Estensione della classe PrescriptionData che restituisce una rappresentazione XML
        /// della prescrizione secondo lo schema PUBL_IMPEGNATIVA
        /// Questo metodo utilizza un trasformatore XSL per preparare l'XML secondo lo schema PUBL_IMPEGNATIVA.
        /// </summary>
        /// <param name="prescriptionData"></param>
        /// <param name="pazienteDemat"></param>
        /// <returns></returns>
        public static string GetPublImpegnativaXml(this PrescriptionData prescriptionData, Patient pazienteDemat )
        {
            // Holds the serialized prescription, then the stylesheet output, then the enriched
            // document; each stage replaces or edits it in turn.
            var inputPrescriptionDataXmlDoc = new XDocument();

            string result = string.Empty;
            // A null prescription yields an empty string, but a null patient is not checked here
            // and fails later where its members are read.
            if (prescriptionData == null) return string.Empty;

            try
            {
                string xmlPrescriptionData = string.Empty;

                // Serializza la prescrizione
                XmlSerializer serializer = new XmlSerializer(typeof(PrescriptionData));
                using (var textWriter = new StringWriter())
                {
                    using (var xmlWriter = new XmlTextWriter(textWriter) { Formatting = Formatting.Indented })
                    {
                        // Serializes with the default XmlSerializer mapping of PrescriptionData,
                        // so that mapping defines the element names the stylesheet receives.
                        serializer.Serialize(xmlWriter, prescriptionData);
                        xmlPrescriptionData = textWriter.ToString();
                    }
                }
                // Parsing gives a tree that CreateReader can stream into the transform without
                // writing it back to text.
                inputPrescriptionDataXmlDoc = XDocument.Parse(xmlPrescriptionData);
            }
            catch (Exception ex)
            {

                // Exceptions are rethrown unchanged, so the caller either gets the complete XML or
                // an exception, never partial output.
                throw ex;
            }

            try
            {
                // Serializzazione in xml nuovo formato Publ Impegnativa - Demat-12
                XslCompiledTransform xslTransformDemat12 = new XslCompiledTransform();
                StringBuilder sbPublImpegnativaDemat12 = new StringBuilder();
                // Keeps the declaration in the transform output; it is replaced anyway once the
                // patient block is added.
                XmlWriterSettings settingsDemat12 =
                    new XmlWriterSettings { OmitXmlDeclaration = false };
                using (var outxml = XmlWriter.Create(sbPublImpegnativaDemat12, settingsDemat12))
                {
                    // Loads the stylesheet from the MW_PUBL_IMPEGNATIVA_OBJ_to_XML type rather
                    // than from a file or URI.
                    xslTransformDemat12.Load(typeof(MW_PUBL_IMPEGNATIVA_OBJ_to_XML));
                    xslTransformDemat12.Transform(inputPrescriptionDataXmlDoc.CreateReader(), outxml);
                    outxml.Close();
                    outxml.Flush();
                }

                // Reparses the transform output so the stylesheet's result can be edited as a
                // tree.
                inputPrescriptionDataXmlDoc = XDocument.Parse(sbPublImpegnativaDemat12.ToString());

            }
            catch (Exception ex)
            {
                throw ex;
            }

            try
            {
                // Sets the declaration explicitly, including standalone "yes", which the
                // serialized output keeps.
                inputPrescriptionDataXmlDoc.Declaration = new XDeclaration("1.0", "UTF-8", "yes");
                // Throws if the transformed document has no root or no DATI element; only the
                // first DATI gets the patient block as its next sibling.
                XElement rootPrescrizioneData = inputPrescriptionDataXmlDoc.Root.Descendants("DATI").First();

                #region Composizione XML associa aggiuntivi
                // Null patient values give empty elements that the pruning step below drops. Dates
                // are written as yyyyMMdd, so 5 March 1980 becomes 19800305. Any sex other than
                // Maschio is written as F. The phone number appears twice, directly as TEL and
                // again inside TELS. ASSISTITO carries N1 and PS carries CODICE and VERSIONE
                // attributes even when those are empty. Because of those attributes, the pruning
                // step keeps ASSISTITO, PS and PS's ancestors.
                rootPrescrizioneData.AddAfterSelf(

                    new XElement("NSP_DETAGGI",
                    new XElement("ASSISTITO",
                    new XAttribute("N1", "310"),
                    new XElement("COGNOMEPZ", pazienteDemat.Cognome),
                    new XElement("NOMEPZ", pazienteDemat.Nome),
                    new XElement("ANAGRAFICAPZ",
                    new XElement("CODFISCPZ", pazienteDemat.CodiceFiscale),
                    new XElement("INDINPUTASSACC", pazienteDemat.CodiceSanitario),
                    new XElement("ASSISTITOSSN", pazienteDemat.AssistitoSsn),
                    new XElement("PERSFISPZ", pazienteDemat.Titolo),
                    new XElement("SESSOPZ", pazienteDemat.Sesso == Sesso.Maschio ? "M" : "F"),
                    new XElement("EMAILPERSONALE", pazienteDemat.Email),
                    new XElement("CELL", pazienteDemat.Cellulare),
                    new XElement("TEL", pazienteDemat.Telefono),
                    new XElement("TELS", new XElement("TEL", pazienteDemat.Telefono)),
                    new XElement("NASCITAPZ",
                        new XElement("DATANASCITAPZ", pazienteDemat.NascitaData?.ToString("yyyyMMdd")),
                        new XElement("COMNASCITAPZ", pazienteDemat.NascitaComune?.Nome) ,
                        new XElement("ISTATNASCITAPZ", pazienteDemat.NascitaComune?.CodiceIstat) ,
                        new XElement("PROVNASCITAPZ", pazienteDemat.NascitaComune?.Provincia)
                        ),
                    new XElement("RESIDENZAPZ", new XElement("INDIRIZZOPZ",
                        new XElement("VIAPZ", pazienteDemat.Residenza?.Via),
                        new XElement("NUMEROPZ", pazienteDemat.Residenza?.Numero),
                        new XElement("CAPPZ", pazienteDemat.Residenza?.Cap),
                        new XElement("COMPZ", pazienteDemat.Residenza?.Comune?.Nome),
                        new XElement("ISTATPZ", pazienteDemat.Residenza?.Comune?.CodiceIstat),
                        new XElement("REGIONEPZ", pazienteDemat.Residenza?.Comune?.CodiceRegione),
                        new XElement("PROVPZ", pazienteDemat.Residenza?.Provincia)
                        )),
                    new XElement("DOMICILIOPZ", new XElement("INDIRIZZOPZ",
                        new XElement("VIAPZ", pazienteDemat.Domicilio?.Via),
                        new XElement("NUMEROPZ", pazienteDemat.Domicilio?.Numero),
                        new XElement("CAPPZ", pazienteDemat.Domicilio?.Cap),
                        new XElement("COMPZ", pazienteDemat.Domicilio?.Comune?.Nome),
                        new XElement("ISTATPZ", pazienteDemat.Domicilio?.Comune?.CodiceIstat),
                        new XElement("REGIONEPZ", pazienteDemat.Domicilio?.Comune?.CodiceRegione),
                        new XElement("PROVPZ", pazienteDemat.Domicilio?.Provincia)
                        )),
                    new XElement("ASSIC_TESSERA_SANITARIA",
                        new XElement("CODICETESSERASANITARIA", pazienteDemat.CodiceTesseraSanitaria),
                        new XElement("SCADENZATESSERASANTIARIA", pazienteDemat.ScadenzaTesseraSantiaria),
                        new XElement("CODICENAZIONETESSERA", pazienteDemat.CodiceNazioneTessera),
                        new XElement("IDENTIFICATIVOISTITUZIONETESSERA", pazienteDemat.IdentificativoIstituzioneTessera),
                        new XElement("IDENTIFICATIVOPERSONALETESSERA", pazienteDemat.IdentificativoPersonaleTessera))),
                    new XElement("ASSISTITO_DECEDUTO", new XElement("DATADECESSO", pazienteDemat.DecessoData?.ToString("yyyyMMdd"))),
                    new XElement("ASSISTITO_ASLASSISTENZA", new XElement("ASLPZ",
                        new XElement("CODICEASLASSISTENZA", pazienteDemat.AslAssistenza?.Codice),
                        new XElement("PROVINCIAASLASSISTENZA", pazienteDemat.AslAssistenza?.Provincia),
                        new XElement("CODICEREGIONEASLASSISTENZA", pazienteDemat.AslAssistenza?.CodiceRegione)
                        )),
                        new XElement("ASSISTITO_APPARTENENZA", new XElement("ASLPZ",
                        new XElement("CODICEASLAPPARTENENZA", pazienteDemat.AslAppartenenza?.Codice),
                        new XElement("PROVINCIAASLAPPARTENENZA", pazienteDemat.AslAppartenenza?.Provincia),
                        new XElement("CODICEREGIONEASLAPPARTENENZA", pazienteDemat.AslAppartenenza?.CodiceRegione)
                        )),
                    new XElement("DETAGGIO_PRESCRIZIONE",
                        new XElement("PS", new XAttribute("CODICE", pazienteDemat?.IdAnagraficoDiProgetto?.Key ?? string.Empty), new XAttribute("VERSIONE", pazienteDemat?.IdAnagraficoDiProgetto?.Value ?? string.Empty), string.Empty))
                )));

#endregion
            }
            catch (Exception ex)
            {

                throw ex;
            }

            

            // Rimozione elementi vuoti
            try
            {
                // Removes, anywhere in the document, each element whose text is empty or
                // whitespace, that has no attributes, and whose descendants all meet the same
                // test. For example, with no Residenza, VIAPZ through PROVPZ are empty, so
                // INDIRIZZOPZ and RESIDENZAPZ go as well. DETAGGIO_PRESCRIZIONE stays because its
                // PS child has attributes.
                inputPrescriptionDataXmlDoc.Descendants()
                        .Where(e => (e.IsEmpty || string.IsNullOrWhiteSpace(e.Value)) && !e.HasAttributes && e.Descendants().All(f => (f.IsEmpty || string.IsNullOrWhiteSpace(f.Value)) && !f.HasAttributes))
                        .Remove();
            }
            catch (Exception ex)
            {
                throw ex;
            }


            // Cast di xdocument in stringa
            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // Writing through a UTF-8 stream writer rather than a StringWriter makes the
                    // saved declaration report UTF-8 instead of UTF-16.
                    using (StreamWriter streamWriter = new StreamWriter(memoryStream, Encoding.UTF8))
                    {
                        inputPrescriptionDataXmlDoc.Save(streamWriter);
                        // Rewinds the stream so the reader starts from the first byte the writer
                        // produced.
                        memoryStream.Position = 0L;
                        // The reader detects and skips the byte-order mark the UTF-8 writer emits,
                        // so the string starts at the XML declaration.
                        using (StreamReader r = new StreamReader(memoryStream, Encoding.UTF8))
                        {
                            result = r.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception ex)
            { throw ex; }

            // Empty only when the prescription was null; otherwise the full serialized document.
            return result;
        }
    }
}
