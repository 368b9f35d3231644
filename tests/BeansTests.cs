/*
 * Unit tests for the bean library. Factory helpers build a sample patient, doctor and
 * prescription, which the tests pass to the XML builders before checking element names and values
 * in the documents they return. Further tests fix the expected behaviour of parameter-list XML
 * round trips, string and date conversions, status decoding, validity rules, additional-field XML
 * and the file naming of two LogCommon classes. The factories are internal static so the second
 * test class can reuse them. Each call returns new objects, so a test may change its copy without
 * affecting any other test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Eu.Teltaza.MilleCommons.Beans;
using Eu.Teltaza.MilleCommons.Beans.Beans;
using Xunit;

namespace Mille.Tests
{
    public class BeansTests
    {
        /// <summary>
        /// The sample patient's values are what the assertions below look for, so changing one of
        /// them here means changing the matching assertion. The project registry pair is ("MPI",
        /// "12345"), and the message test expects its second item as codice_anagra.
        /// </summary>
        internal static Patient NewPatient() => new Patient
        {
            Cognome = "ROSSI", Nome = "MARIO", CodiceFiscale = "RSSMRA80A01H501U", CodiceSanitario = "80380000001",
            Sesso = Sesso.Maschio, NascitaData = new DateTime(1980, 1, 1),
            NascitaComune = new Comune { Nome = "ROMA", CodiceIstat = "058091", Provincia = "RM" },
            Residenza = new Indirizzo { Via = "VIA ROMA", Numero = "1", Cap = "00100", Comune = new Comune { Nome = "ROMA", CodiceIstat = "058091" } },
            AslAssistenza = new Asl { Codice = "201", CodiceRegione = "120", Provincia = "RM" },
            IdAnagraficoDiProgetto = new KeyValuePair<string, string>("MPI", "12345"),
        };

        /// <summary>
        /// The default fiscal code is the one the patient message test expects as the sender's
        /// codice_fiscale, and cf gives a doctor with another code.
        /// </summary>
        internal static Practitioner NewPractitioner(string cf = "VRDGPP70A01H501X") => new Practitioner
        {
            Cognome = "VERDI", Nome = "GIUSEPPE", CodiceFiscale = cf, CodiceRegionale = "R123", CodiceRegione = "120", CodiceAsl = "201",
        };

        /// <summary>
        /// Holds one lab test item with quantity 1 and one drug item with quantity 2. concessoSsn
        /// is stored as the string "true" or "false", which is the form the XML test reads back
        /// from concesso_ssn.
        /// </summary>
        internal static PrescriptionData NewPrescription(bool concessoSsn = true) => new PrescriptionData
        {
            CatalogoNome = "CATALOGO", CatalogoVersione = "1.0",
            Impegnativa = new ImpegnativaDemat
            {
                Tipo_impegnativa = "P", Concesso_ssn = concessoSsn ? "true" : "false", Urgenza = "B",
                Accertamenti = new List<AccertamentoDemat> { new AccertamentoDemat { Nome_prescrizione = "EMOCROMO", Codice_nomenclatore_tariffario = "90.62.2", Quantita_da_riga_impegnativa = 1 } },
                Farmaci = new List<FarmacoDemat> { new FarmacoDemat { Nome_farmaco_stampato = "TACHIPIRINA 500MG", Codice_minsan = "012745093", Quantita_da_riga_impegnativa = 2 } },
            },
        };

        [Fact]
        public void GetPublImpegnativaXml_HoldsItemsAndPatientWithoutEmptyElements()
        {
            var patient = NewPatient();
            // AssistitoSsn is set only here and not in the factory, so the ASSISTITOSSN assertion
            // checks a value this test supplies.
            patient.AssistitoSsn = "S";
            var doc = XDocument.Parse(NewPrescription().GetPublImpegnativaXml(patient));

            Assert.Equal("Publ_Impegnativa", doc.Root.Name.LocalName);
            Assert.Equal("EMOCROMO", doc.Root.Element("Elenco_prescrizioni_accertamenti").Element("PRESCRIZIONE_ACCERTAMENTO").Element("nome_prescrizione").Value);
            Assert.Equal("TACHIPIRINA 500MG", doc.Root.Element("Elenco_prescrizioni_farmaci").Element("PRESCRIZIONE_FARMACO").Element("nome_farmaco_stampato").Value);
            var impegnativa = doc.Root.Element("Elenco_impegnative").Element("IMPEGNATIVA");
            Assert.Equal("P", impegnativa.Element("tipo_impegnativa").Value);
            Assert.Equal("true", impegnativa.Element("concesso_ssn").Value);
            Assert.Equal("CATALOGO", doc.Root.Element("DATI").Element("descrizione_catalogo").Value);
            var assistito = doc.Root.Element("NSP_DETAGGI").Element("ASSISTITO");
            Assert.Equal("ROSSI", assistito.Element("COGNOMEPZ").Value);
            Assert.Equal("RSSMRA80A01H501U", assistito.Element("ANAGRAFICAPZ").Element("CODFISCPZ").Value);
            // Single() fails if SESSOPZ appears more than once, so this also checks that the sex
            // is written once; Sesso.Maschio is expected as "M".
            Assert.Equal("M", assistito.Element("ANAGRAFICAPZ").Elements("SESSOPZ").Single().Value);
            Assert.Equal("S", assistito.Element("ANAGRAFICAPZ").Element("ASSISTITOSSN").Value);
            // The birth date 1980-01-01 is expected here as 19800101 (yyyyMMdd), while the patient
            // message test expects 01-01-1980 for the same date.
            Assert.Equal("19800101", assistito.Descendants("DATANASCITAPZ").Single().Value);
            // No element anywhere may be blank unless it, or an element under it, carries
            // attributes, so an element kept only for its attributes passes.
            Assert.DoesNotContain(doc.Descendants(), e => string.IsNullOrWhiteSpace(e.Value) && !e.HasAttributes && !e.Descendants().Any(d => d.HasAttributes));
            // The prescription never sets motivo, so the element is expected to be left out rather
            // than written empty.
            Assert.Null(impegnativa.Element("motivo"));
        }
    }
}

namespace Mille.Tests
{
    public class BeansRulesTests
    {
        [Fact]
        public void PatientMessages_CarrySenderReceiverAndPatient()
        {
            var patient = BeansTests.NewPatient();
            var doctor = BeansTests.NewPractitioner();

            // The _TRUE variant is expected to place the sender under header/submessage_paziente,
            // while GetXmlMw_Publ_Paziente below is only checked for a header/submessage element.
            var truePatient = XDocument.Parse(patient.GetXmlMw_Publ_Paziente_TRUE(doctor)).Root;
            Assert.Equal("transaction", truePatient.Name.LocalName);
            // Xmlns here is an ordinary element whose text names the message type; it is not an
            // XML namespace declaration.
            Assert.Equal("mw_publ_paziente", truePatient.Element("header").Element("Xmlns").Value);
            Assert.Equal("VRDGPP70A01H501X", truePatient.Element("header").Element("submessage_paziente").Element("Mittente").Element("anagrafica").Element("codice_fiscale").Value);
            Assert.Equal("MILLE", truePatient.Element("header").Element("receiver").Element("name").Value);
            var body = truePatient.Element("body").Element("paziente");
            Assert.Equal("RSSMRA80A01H501U", body.Element("anagrafica").Element("codice_fiscale").Value);
            Assert.Equal("M", body.Element("anagrafica").Element("sesso").Value);
            // In this message the birth date is expected in dd-MM-yyyy form.
            Assert.Equal("01-01-1980", body.Element("anagrafica").Element("luogo_di_nascita").Element("data").Value);
            Assert.Equal("12345", body.Element("anagraficobambino").Element("codice_anagra").Value);

            Assert.NotNull(XDocument.Parse(patient.GetXmlMw_Publ_Paziente(doctor)).Root.Element("header").Element("submessage"));
            var anagrafica = XDocument.Parse(patient.GetXmlMw_Anagrafica(doctor)).Root;
            Assert.Equal("transaction_anagrafica", anagrafica.Name.LocalName);
            // The casing differs on purpose: mw_Publ_Paziente is expected here, and
            // mw_publ_paziente in the _TRUE message.
            Assert.Equal("mw_Publ_Paziente", anagrafica.Element("header").Element("Xmlns").Value);

            patient.IdAnagraficoDiProgetto = null;
            // With the project id cleared, anagraficobambino/codice_anagra is still expected in
            // the output, now empty.
            Assert.Equal(string.Empty, XDocument.Parse(patient.GetXmlMw_Anagrafica(doctor)).Root.Element("body").Element("paziente").Element("anagraficobambino").Element("codice_anagra").Value);
        }

        [Fact]
        public void ParamsXml_EncodeDecodeAndAdd()
        {
            var xml = new Dictionary<string, string> { { "Nre", "1200A0000001" } }.EncodeToParamsXml();
            // Adding Nre again is expected to replace its first value, and adding a null value is
            // expected to add nothing. This leaves two keys: Pin, and Nre holding the second
            // number.
            xml = xml.AddToParamsXml("Pin", "1234").AddToParamsXml("Nre", "1200A0000002").AddToParamsXml("Null", null);

            var decoded = xml.DecodeFromParamsXml();
            Assert.Equal(2, decoded.Count);
            Assert.Equal("1200A0000002", decoded.GetParameter("Nre"));
            // A key that is not present gives an empty string, not null.
            Assert.Equal(string.Empty, decoded.GetParameter("Missing"));
            // Text that is not XML, and null, both decode to an empty collection instead of
            // throwing.
            Assert.Empty("not xml".DecodeFromParamsXml());
            Assert.Empty(((string)null).DecodeFromParamsXml());
        }

        [Fact]
        public void StringConversions()
        {
            Assert.True("True".StringToLogic());
            Assert.True("1".StringToLogic());
            Assert.True("yes".StringToLogic());
            // "2" counts as true as well as "1", so a number other than 1 is also read as true;
            // "no" and the empty string give false.
            Assert.True("2".StringToLogic());
            Assert.False("no".StringToLogic());
            Assert.False("".StringToLogic());
            // Each character becomes two uppercase hex digits: 'A' is 0x41, so "ABC" gives
            // "414243".
            Assert.Equal("414243", "ABC".StringToHex());
            Assert.Equal("ABC", "414243".HexToString());
            // C3A8 is the two-byte UTF-8 form of è, so esa2string is expected to decode the hex as
            // UTF-8 rather than one character per byte.
            Assert.Equal("è", "C3A8".esa2string());
            Assert.Equal("2.16.840.1.113883.2.9.4.3.2", OID_Organization.MEF.GetOid());
            Assert.Equal(new DateTime(2025, 6, 30), "2025-06-30".StringToDate());
            // Text that is not a date gives null, so StringToDate returns a nullable date.
            Assert.Null("non una data".StringToDate());
        }

        [Fact]
        public void StatusDecodeAndResponse()
        {
            Assert.Equal("SOSPESA", PrescriptionStatus.S.Decode());
            Assert.Equal("CANCELLATA_NON_EROGATA", PrescriptionStatus.N.Decode());
            // Sent has no decoded text and gives an empty string, unlike the one-letter statuses.
            Assert.Equal(string.Empty, PrescriptionStatus.Sent.Decode());

            var empty = new PrescriptionResponse(new ResponseMetadata { RegionalParameters = new Dictionary<string, string>() }, null);
            // An empty RegionalParameters dictionary is expected to come back null from the
            // constructor, while a non-empty one is kept with its single entry.
            Assert.Null(empty.ResponseMetadata.RegionalParameters);
            var full = new PrescriptionResponse(new ResponseMetadata { RegionalParameters = new Dictionary<string, string> { { "Nre", "1" } } }, null);
            Assert.Single(full.ResponseMetadata.RegionalParameters);

            // Both URL options are expected to pass through ReadOnlyMetadata unchanged.
            var readOnly = new ReadOnlyMetadata(new PrescriptionMetadata { OPZIONE_CAMPANIA_urltest_visua_demat = "http://campania/visua", OPZIONE_MEF_urltest_visua_demat = "http://mef/visua" });
            Assert.Equal("http://campania/visua", readOnly.OPZIONE_CAMPANIA_urltest_visua_demat);
            Assert.Equal("http://mef/visua", readOnly.OPZIONE_MEF_urltest_visua_demat);
        }

        [Fact]
        public void IsValidRules()
        {
            Assert.False(new Asl().IsValid());
            Assert.True(new Asl { Distretto = "1" }.IsValid());
            Assert.False(new Comune().IsValid());
            Assert.True(new Comune { Cap = "00100" }.IsValid());
            // Asl and Comune become valid once the field tested here is filled. An Indirizzo needs
            // both Numero and Comune: a street alone, or a Comune without a number, is invalid.
            Assert.False(new Indirizzo { Via = "VIA ROMA" }.IsValid());
            Assert.False(new Indirizzo { Comune = new Comune { Nome = "ROMA" } }.IsValid());
            Assert.True(new Indirizzo { Numero = "1", Comune = new Comune { Nome = "ROMA" } }.IsValid());
        }

        [Fact]
        public void AdditionalFieldsXml_BothWays()
        {
            var item = new AccertamentoDemat { AdditionalFields = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("lato", "dx") } };
            var xml = item.AdditionalFieldsXml;
            // Each pair becomes a child element named by its key, with the value as text, under an
            // AdditionalFields root.
            Assert.Equal("<AdditionalFields><lato>dx</lato></AdditionalFields>", xml.OuterXml);

            // Setting the XML property parses it back into key-value pairs.
            var back = new AccertamentoDemat { AdditionalFieldsXml = xml };
            Assert.Equal("dx", back.AdditionalFields.Single(kv => kv.Key == "lato").Value);
            // No fields give null XML, and null XML gives null fields, not empty ones.
            Assert.Null(new AccertamentoDemat().AdditionalFieldsXml);
            Assert.Null(new AccertamentoDemat { AdditionalFieldsXml = null }.AdditionalFields);
        }

        [Fact]
        public void LogCommonFileNames_BothVersions()
        {
            var request = LogCommon.GetRequestFilename("Invio/Prescritto", ".xml");
            // The slash is dropped from the service name, and the name is wrapped as
            // _Service_request_ followed by the extension.
            Assert.Equal("_InvioPrescritto_request_.xml", request);
            Assert.True(LogCommon.IsRequestOrResponseFilename(request));
            // A name without the _request_ or _response_ markers is not recognised.
            Assert.False(LogCommon.IsRequestOrResponseFilename("pds_mw_prescription_pre.xml"));
            // This LogCommon joins the project prefix to the file name with "(".
            Assert.Equal("MEF(_InvioPrescritto_response_.xml", LogCommon.GetProjectFilename("MEF", LogCommon.GetResponseFilename("InvioPrescritto", ".xml")));
            Assert.Equal("InvioPrescritto", LogCommon.GetServiceFromFilename(request));
            // An underscore inside the service name survives the round trip from name to file name
            // and back.
            Assert.Equal("Invio_Prescritto", LogCommon.GetServiceFromFilename(LogCommon.GetResponseFilename("Invio_Prescritto", ".xml")));

            var contractRequest = Eu.Teltaza.MilleCommons.Contract.LogCommon.GetRequestFilename("Invio/Prescritto", ".xml");
            // The Contract LogCommon replaces the slash with an underscore and puts the file under
            // a request/ folder.
            Assert.Equal("request/Invio_Prescritto_request.xml", contractRequest);
            // Here the project prefix is joined with an underscore, and other.xml, which lacks the
            // request naming, is expected back unchanged.
            Assert.Equal("MEF_" + contractRequest, Eu.Teltaza.MilleCommons.Contract.LogCommon.GetProjectFilename("MEF", contractRequest));
            Assert.Equal("other.xml", Eu.Teltaza.MilleCommons.Contract.LogCommon.GetProjectFilename("MEF", "other.xml"));
        }
    }
}
