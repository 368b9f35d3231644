/*
 * Converts a prescription's PublImpegnativaObj to and from XML. GetPublImpegnativaXml serializes
 * that object with XmlSerializer and reshapes the result with an XSLT stylesheet read from disk.
 * It then inserts a patient block built from a PazienteDemat after the first Elenco_impegnative
 * element and returns the text. SetPublImpegnativaObj goes the other way: it parses XML, replaces
 * PublImpegnativaObj with a new PrescriptionDematCore and fills it node by node. Parsing relies on
 * DeserializeNode, which copies string properties from same-named elements or attributes by
 * reflection, and on IsInImpegnativa, which links prescription nodes to an IMPEGNATIVA through
 * io_id_prescrizione.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.Xsl;

namespace Eu.Teltaza.MilleCommons.Beans
{
    public static class PrescriptionDematExtensionMethods
    {

        /// <summary>
        /// Precondition: PublImpegnativaObj is set and pazienteDemat.NascitaComune is not null. The
        /// stylesheet output must contain an Elenco_impegnative element, or First() throws.
        /// </summary>
        public static String GetPublImpegnativaXml(this PrescriptionDemat prescriptionDemat, PazienteDemat pazienteDemat)
        {

            var myDataRecord = new XDocument();
            String impegnativeObjString = String.Empty;

            try
            {
                // The serializer is built for PrescriptionDematCore, so the object is written with
                // that type's root element and property layout.
                var xmlSerializer = new XmlSerializer(typeof(PrescriptionDematCore));
                using (var sww = new StringWriter())
                {
                    using (XmlWriter writer = new XmlTextWriter(sww) { Formatting = Formatting.Indented })
                    {
                        xmlSerializer.Serialize(writer, prescriptionDemat.PublImpegnativaObj);
                        impegnativeObjString = sww.ToString(); // Your XML
                    }
                }

                myDataRecord = XDocument.Parse(impegnativeObjString);

                XslCompiledTransform xslTransformer = new XslCompiledTransform();
                StringBuilder xmlContent = new StringBuilder();
                using (XmlWriter writer = XmlWriter.Create(xmlContent))
                {
                    // The stylesheet path is relative, so it resolves against the process's
                    // current directory, and it is loaded again on every call.
                    xslTransformer.Load("xslt/MW_PUBL_IMPEGNATIVA_OBJ_to_XML.xsl");
                    xslTransformer.Transform(myDataRecord.CreateReader(), writer);
                    writer.Close();
                    writer.Flush();
                }
                // The transform output is parsed again so the patient block can be inserted with
                // LINQ to XML.
                myDataRecord = XDocument.Parse(xmlContent.ToString());

                //Creazione dell'elenco dei pazienti
                XElement impegnativeNode = myDataRecord.Root.Descendants("Elenco_impegnative").First();
                // The patient block is placed as a sibling directly after the first
                // Elenco_impegnative under the root, not inside it. Null values produce empty
                // elements instead of being left out, so a patient with no Domicilio still gets
                // DOMICILIO/INDIRIZZO with seven empty children. One patient is written, with
                // io_id_paziente 1, and any Sesso other than M is written as F.
                impegnativeNode.AddAfterSelf(
                    new XElement("Elenco_pazienti",
                        new XElement(
                            "PAZIENTE",
                            new XAttribute("io_id_paziente", "1"),
                            new XElement("codice_sanitario", pazienteDemat.CodiceSanitario),
                            new XElement("assistito_ssn", pazienteDemat.AssistitoSsn),
                            new XElement(
                                "PERSONA",
                                new XElement("cognome", pazienteDemat.Cognome),
                                new XElement("nome_persona", pazienteDemat.Nome),
                                new XElement("codice_fiscale", pazienteDemat.CodiceFiscale),
                                new XElement("titolo", pazienteDemat.Titolo),
                                new XElement("sesso", pazienteDemat.Sesso == Sesso.M ? "M" : "F"),
                                new XElement("e-mail", pazienteDemat.Email),
                                new XElement("telefono_cellulare", pazienteDemat.Cellulare),
                                new XElement("telefono", pazienteDemat.Telefono),
                                new XElement(
                                    "NASCITA",
                                    new XElement("data_evento", pazienteDemat.NascitaData?.ToString("yyyy-MM-dd")),
                                    new XElement("comune", pazienteDemat.NascitaComune.Nome),
                                    new XElement("codice_comune_istat", pazienteDemat.NascitaComune.CodiceIstat),
                                    new XElement("sigla_provincia", pazienteDemat.NascitaComune.Provincia)
                                ),
                                new XElement(
                                    "RESIDENZA",
                                    new XElement(
                                        "INDIRIZZO",
                                        new XElement("via_piazza", pazienteDemat.Residenza?.Via),
                                        new XElement("numero_civico", pazienteDemat.Residenza?.Numero),
                                        new XElement("cap", pazienteDemat.Residenza?.Cap),
                                        new XElement("comune", pazienteDemat.Residenza?.Comune.Nome),
                                        new XElement("codice_comune_istat", pazienteDemat.Residenza?.Comune.CodiceIstat),
                                        new XElement("codice_regione", pazienteDemat.Residenza?.Comune.CodiceRegione),
                                        new XElement("sigla_provincia", pazienteDemat.Residenza?.Provincia)
                                    )
                                ),
                                new XElement(
                                    "DOMICILIO",
                                    new XElement(
                                        "INDIRIZZO",
                                        new XElement("via_piazza", pazienteDemat.Domicilio?.Via),
                                        new XElement("numero_civico", pazienteDemat.Domicilio?.Numero),
                                        new XElement("cap", pazienteDemat.Domicilio?.Cap),
                                        new XElement("comune", pazienteDemat.Domicilio?.Comune.Nome),
                                        new XElement("codice_comune_istat", pazienteDemat.Domicilio?.Comune.CodiceIstat),
                                        new XElement("codice_regione", pazienteDemat.Domicilio?.Comune.CodiceRegione),
                                        new XElement("sigla_provincia", pazienteDemat.Domicilio?.Provincia)
                                    )
                                ),
                                new XElement(
                                    "TEAM",
                                    new XElement("numero_tessera", pazienteDemat.CodiceTesseraSanitaria),
                                    new XElement("data_scadenza", pazienteDemat.ScadenzaTesseraSantiaria),
                                    new XElement("codice_nazione", pazienteDemat.CodiceNazioneTessera),
                                    new XElement("codice_identificativo_istituzione", pazienteDemat.IdentificativoIstituzioneTessera),
                                    new XElement("codice_identificativo_personale", pazienteDemat.IdentificativoPersonaleTessera)
                                )
                            ),
                            new XElement (
                                    "ASL_DI_ASSISTENZA",
                                    new XElement (
                                        "ASL",
                                        new XElement("codice_asl", pazienteDemat.AslAssistenza?.Codice),
                                        new XElement("provincia", pazienteDemat.AslAssistenza?.Provincia)
                                    )
                                ),
                            new XElement (
                                    "ASL_DI_APPARTENENZA",
                                    new XElement (
                                        "ASL",
                                        new XElement("codice_asl", pazienteDemat.AslAppartenenza?.Codice),
                                        new XElement("provincia", pazienteDemat.AslAppartenenza?.Provincia)
                                    )
                                ),
                                new XElement("ELENCO_ID_ESTERNI",
                                    new XElement("id_esterno", new XAttribute("fonte", pazienteDemat.IdAnagraficoDiProgetto.Key), pazienteDemat.IdAnagraficoDiProgetto.Value)
                            )
                            )
                        )
                    );
            }
            catch (Exception e)
            {
                throw e;
            }

            // XDocument.ToString leaves out the XML declaration, so the returned text starts at
            // the root element.
            return myDataRecord.ToString();
        }

        /// <summary>
        /// Input must contain descrizione_catalogo and versione_catalogo elements, because the
        /// first of each is read through .Value. Impegnative is created even when empty. Problemi,
        /// Consensi and Esenzioni stay null when the input has none.
        /// </summary>
        public static void SetPublImpegnativaObj(this PrescriptionDemat prescriptionDemat, String publImpegnativaXml)
        {
            try
            {
                XDocument document;
                // DTD markup is processed, but with no resolver nothing external is fetched.
                // Internal entity expansion is capped at ten million characters, and
                // whitespace-only nodes are skipped.
                var readerSettings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Parse,
                    XmlResolver = null,
                    IgnoreWhitespace = true,
                    MaxCharactersFromEntities = 10000000
                };
                using (var reader = XmlReader.Create(new StringReader(publImpegnativaXml), readerSettings))
                {
                    document = XDocument.Load(reader);
                }

                // The new object is assigned before it is filled, so an exception later leaves
                // PublImpegnativaObj replaced and partly populated. DataCompilazione comes from
                // the constructor's clock and is not read from the XML.
                prescriptionDemat.PublImpegnativaObj = new PrescriptionDematCore();
                prescriptionDemat.PublImpegnativaObj.CatalogoNome = document.Descendants("descrizione_catalogo").FirstOrDefault().Value;
                prescriptionDemat.PublImpegnativaObj.CatalogoVersione = document.Descendants("versione_catalogo").FirstOrDefault().Value;
                prescriptionDemat.PublImpegnativaObj.Impegnative = new List<ImpegnativaDemat>();
                // Each IMPEGNATIVA anywhere in the document becomes one ImpegnativaDemat, in
                // document order. Because DeserializeNode searches all descendants, a property can
                // take its value from a matching element nested deeper inside.
                foreach (XElement impegnativaNode in document.Descendants("IMPEGNATIVA"))
                {
                    ImpegnativaDemat impegnativaDemat = new ImpegnativaDemat();
                    DeserializeNode(impegnativaNode, impegnativaDemat);

                    // Only the first ESENZIONE inside the impegnativa is kept. Esenzione stays
                    // unset when there is none.
                    IEnumerable<XElement> esenzione = impegnativaNode.Descendants("ESENZIONE");
                    if (esenzione.Any())
                    {
                        impegnativaDemat.Esenzione = new EsenzioneDemat();
                        DeserializeNode(esenzione.FirstOrDefault(), impegnativaDemat.Esenzione);
                    }

                    // Prescription nodes are gathered from the whole document, accertamento nodes
                    // first and then varia nodes, and kept only when IsInImpegnativa links them
                    // here. A node referenced by two impegnative is mapped into both.
                    IEnumerable<XElement> accertamenti = document.Descendants("PRESCRIZIONE_ACCERTAMENTO").Concat(document.Descendants("PRESCRIZIONE_VARIA")).Where(node => IsInImpegnativa(node, impegnativaNode));
                    if (accertamenti.Any())
                    {
                        impegnativaDemat.Accertamenti = new List<AccertamentoDemat>();
                        foreach (XElement accertamenti_node in accertamenti)
                        {
                            String io_id_prescrizione = (String)accertamenti_node.Attribute("io_id_prescrizione");
                            String io_id_problema = (String)accertamenti_node.Attribute("io_id_problema");

                            Int32 quantitaDaRigaImpegnativa = 0;
                            Boolean isPrelievo = false;
                            // The quantity comes from the RIGA_IMPEGNATIVA with the same
                            // io_id_prescrizione. For example, a row with io_id_prescrizione 3 and
                            // quantita 2 gives 2. TryParse yields 0 when no row matches, or when
                            // quantita is missing or not an integer. Rows scanned need the
                            // attribute, since Equals is called on its value.
                            _ = Int32.TryParse(impegnativaNode.Descendants("RIGA_IMPEGNATIVA")
                                .Where(node => ((String)node.Attribute("io_id_prescrizione")).Equals(io_id_prescrizione))
                                .Select(node => (String)node.Element("quantita")).FirstOrDefault(), out quantitaDaRigaImpegnativa);
                            // Any zero falls through to RIGA_PRELIEVO, including a row that really
                            // says 0. IsPrelievo is then set even if no prelievo row matches and
                            // the quantity stays 0.
                            if (quantitaDaRigaImpegnativa.Equals(0))
                            {
                                _ = Int32.TryParse(impegnativaNode.Descendants("RIGA_PRELIEVO")
                                .Where(node => ((String)node.Attribute("io_id_prescrizione")).Equals(io_id_prescrizione))
                                .Select(node => (String)node.Element("quantita")).FirstOrDefault(), out quantitaDaRigaImpegnativa);
                                isPrelievo = true;
                            }

                            // Tells the two node kinds apart after Concat merged them into one
                            // sequence.
                            Boolean isVaria = accertamenti_node.Name == "PRESCRIZIONE_VARIA" ? true : false;

                            // Code and code type both come from the first CODICE_PRESCRIZIONE
                            // under the prescription node, each null when absent.
                            var codicePrescrizione = new CodicePrescrizioneDemat (
                                accertamenti_node.Descendants("CODICE_PRESCRIZIONE").Select(node => (String)node.Element("codice")).FirstOrDefault(),
                                accertamenti_node.Descendants("CODICE_PRESCRIZIONE").Select(node => (String)node.Element("tipo_codice")).FirstOrDefault()
                            );

                            // Allergens are read from the whole impegnativa, not from the
                            // prescription, so each accertamento of one impegnativa gets an equal
                            // list, built afresh. Missing child elements come through as null.
                            var allergeni = impegnativaNode.Descendants("ALLERGENI")
                                .Select(node => new AllergeneDemat((String)node.Element("oid"), (String)node.Element("codice"), (String)node.Element("valore")))
                                .ToList();

                            AccertamentoDemat accertamentoArr = new AccertamentoDemat();
                            // DeserializeNode fills only string properties, so quantity, flags,
                            // code and allergens are set explicitly afterwards.
                            DeserializeNode(accertamenti_node, accertamentoArr);
                            accertamentoArr.Quantita_da_riga_impegnativa = quantitaDaRigaImpegnativa;
                            accertamentoArr.IsVaria = isVaria;
                            accertamentoArr.IsPrelievo = isPrelievo;
                            accertamentoArr.Codice_prescrizione = codicePrescrizione;
                            accertamentoArr.Allergeni = allergeni;

                            impegnativaDemat.Accertamenti.Add(accertamentoArr);
                        }
                    }

                    IEnumerable<XElement> farmaci = document.Descendants("PRESCRIZIONE_FARMACO").Where(node => IsInImpegnativa(node, impegnativaNode));
                    if (farmaci.Any())
                    {
                        impegnativaDemat.Farmaci = new List<FarmacoDemat>();

                        foreach (XElement farmacoNode in farmaci)
                        {
                            int quantitaDaRigaImpegnativa = 0;

                            String io_id_prescrizione = (String)farmacoNode.Attribute("io_id_prescrizione");
                            String io_id_problema = (String)farmacoNode.Attribute("io_id_problema");

                            // Drugs look only at RIGA_IMPEGNATIVA, with no prelievo fallback, so
                            // an unmatched row leaves the quantity at 0.
                            _ = int.TryParse(impegnativaNode.Descendants("RIGA_IMPEGNATIVA")
                                .Where(node => ((String)node.Attribute("io_id_prescrizione")).Equals(io_id_prescrizione))
                                .Select(node => (String)node.Element("quantita")).FirstOrDefault(), out quantitaDaRigaImpegnativa);

                            FarmacoDemat farmaco = new FarmacoDemat();
                            DeserializeNode(farmacoNode, farmaco);
                            farmaco.Quantita_da_riga_impegnativa = quantitaDaRigaImpegnativa;
                            impegnativaDemat.Farmaci.Add(farmaco);
                        }
                    }

                    prescriptionDemat.PublImpegnativaObj.Impegnative.Add(impegnativaDemat);
                }




                //PROBLEMA

                IEnumerable<XElement> problemi = document.Descendants("PROBLEMA");
                // Problems, consents and the exemptions below are collected document-wide,
                // regardless of which impegnativa they sit in.
                if (problemi.Any())
                {
                    prescriptionDemat.PublImpegnativaObj.Problemi = new List<ProblemaDemat>();
                    foreach (XElement problema_node in problemi)
                    {
                        ProblemaDemat problema = new ProblemaDemat();
                        DeserializeNode(problema_node, problema);
                        prescriptionDemat.PublImpegnativaObj.Problemi.Add(problema);
                    }
                }

                //PRIVACY

                IEnumerable<XElement> consensi = document.Descendants("AUTORIZZAZIONE_PRIVACY");
                if (consensi.Any())
                {
                    prescriptionDemat.PublImpegnativaObj.Consensi = new List<ConsensoDemat>();
                    foreach (XElement consenso_node in consensi)
                    {
                        ConsensoDemat consenso = new ConsensoDemat();
                        DeserializeNode(consenso_node, consenso);
                        prescriptionDemat.PublImpegnativaObj.Consensi.Add(consenso);
                    }
                }

                //ESENZIONE
                IEnumerable<XElement> esenzioni = document.Descendants("Elenco_esenzioni").Descendants("ESENZIONE");
                // Only ESENZIONE elements under an Elenco_esenzioni count here. One nested in an
                // IMPEGNATIVA outside such a list goes only to that impegnativa's Esenzione.
                if (esenzioni.Any())
                {
                    prescriptionDemat.PublImpegnativaObj.Esenzioni = new List<EsenzioneDemat>();
                    foreach (XElement esenzione_node in esenzioni)
                    {
                        EsenzioneDemat esenzione = new EsenzioneDemat();
                        DeserializeNode(esenzione_node, esenzione);
                        prescriptionDemat.PublImpegnativaObj.Esenzioni.Add(esenzione);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Prescrizione richiamata da una riga (io_id_prescrizione) dell'impegnativa
        /// </summary>
        private static Boolean IsInImpegnativa(XElement prescrizioneNode, XElement impegnativaNode)
        {
            // Checks every descendant of the impegnativa at any depth. For example, a
            // RIGA_PRELIEVO carrying io_id_prescrizione 5 links the prescription node carrying 5.
            return impegnativaNode.Descendants().Any(riga => (String)riga.Attribute("io_id_prescrizione") == (String)prescrizioneNode.Attribute("io_id_prescrizione"));
        }

        /// <summary>
        /// Fills the public String properties of objNode; properties of other types are untouched.
        /// The name is lowercased. If it starts with attribute_, the rest names an attribute, so
        /// Attribute_io_id_prescrizione reads io_id_prescrizione. Otherwise it names the first
        /// descendant element at any depth, so Codice reads the first codice. Uppercase element
        /// names never match, and a property with no match is set to null.
        /// </summary>
        private static void DeserializeNode(XElement xmlNode, Object objNode)
        {
            foreach (var field in objNode.GetType().GetProperties().Where(field => field.PropertyType.Equals(typeof(String))))
            {
                String nodeName= field.Name.ToLower();
                if (nodeName.StartsWith("attribute_"))
                {
                    field.SetValue(objNode, xmlNode.Attributes(nodeName.Substring("attribute_".Length)).FirstOrDefault()?.Value);
                }
                else
                {
                    field.SetValue(objNode, xmlNode.Descendants(nodeName).FirstOrDefault()?.Value);
                }
            }
        }
    }
}
