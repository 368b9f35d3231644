/*
 * Exercises the static DEMAT_BASE conversions and the MilleUtils stylesheet helpers on a
 * prescription built by BeansTests. The prescription is first written as the pre-transform XML
 * and, where needed, turned into post-transform XML by GetMwPrescriptionPost. It is then converted
 * for a regional project and inspected by path through MilleUtils.GetValue and GetOccurrences.
 * Each test gets its own log list, filled through the Log delegate, so failures show up as
 * level|text entries rather than as exceptions. The MEF test goes on to chain the output through a
 * second stylesheet into XSL-FO and render it to PDF.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using Eu.Teltaza.MilleCommons.Beans;
using Eu.Teltaza.MilleCommons.Utility;
using Eu.Teltaza.MilleDemat;
using Xunit;

namespace Mille.Tests
{
    public class DematBaseTests
    {
        /// <summary>
        /// Holds every message the conversions report, as level and text joined by a pipe. Tests
        /// check its count and read entries by index, so the order of calls within a test matters.
        /// </summary>
        private readonly List<string> log = new List<string>();
        /// <summary>
        /// Matches the log delegate shape the conversions expect. The logger name and the exception
        /// are dropped, so only the level and the text can be asserted.
        /// </summary>
        private void Log(string text, LogLevel level, string logger, Exception ex) => log.Add(level + "|" + text);

        /// <summary>
        /// Builds the pre-transform prescription XML from a new prescription and patient. The flag
        /// passes straight through and picks an SSN or a non-SSN prescription; the method is
        /// internal so other test classes can reuse it.
        /// </summary>
        internal static string MwPrescriptionPre(bool concessoSsn = true) => BeansTests.NewPrescription(concessoSsn).GetPublImpegnativaXml(BeansTests.NewPatient());

        /// <summary>
        /// LoadXml throws on an empty or malformed string. A conversion that wrongly returns empty
        /// therefore fails the test here, before any value assertion.
        /// </summary>
        private static XmlDocument Doc(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        /// <summary>
        /// Fixes the NRE and uses practitioners whose codes tell the titolare and firmatario slots
        /// apart, so the VENETO checks can see which actor ends up in CfMedico1 and which in
        /// CfMedico2. A null regional map becomes an empty dictionary.
        /// </summary>
        private string AsyncRed(string projectId, string pre, Dictionary<string, string> regionalParameters = null) =>
            DEMAT_BASE.GetDematXmlForAsyncRedPrescription(projectId, pre, "1200A0000001", regionalParameters ?? new Dictionary<string, string>(),
                BeansTests.NewPractitioner("TITOLARE00000000"), BeansTests.NewPractitioner("TITOLARE00000000"), BeansTests.NewPractitioner("FIRMATARIO000000"), BeansTests.NewPractitioner("TITOLARE00000000"), "", Log, null);

        [Fact]
        public void AsyncRedPrescription_ForVenetoAndApss()
        {
            var veneto = Doc(AsyncRed("VENETO", MwPrescriptionPre()));
            Assert.Equal("InvioPrescrittoRichiesta", veneto.DocumentElement.Name);
            // CodiceAss comes back encrypted with the fse certificate, so it is decrypted before
            // comparing; CodiceAssNoCript carries the same code in clear.
            Assert.Equal("RSSMRA80A01H501U", MilleUtilsTests.Decrypt("fse", MilleUtils.GetValue(veneto, "InvioPrescrittoRichiesta/CodiceAss")));
            Assert.Equal("RSSMRA80A01H501U", MilleUtils.GetValue(veneto, "InvioPrescrittoRichiesta/CodiceAssNoCript"));
            Assert.Equal("TITOLARE00000000", MilleUtils.GetValue(veneto, "InvioPrescrittoRichiesta/CfMedico1"));
            Assert.Equal("FIRMATARIO000000", MilleUtils.GetValue(veneto, "InvioPrescrittoRichiesta/CfMedico2"));
            Assert.Equal("1200A0000001", MilleUtils.GetValue(veneto, "InvioPrescrittoRichiesta/Nre"));

            var apss = Doc(AsyncRed("APSS", MwPrescriptionPre(), new Dictionary<string, string> { { "PrelievoDomiciliare", "SI" } }));
            // The parameter given as SI appears lower-cased in the APSS output, and the test
            // prescription's two lines both reach ElencoPrescrizioni.
            Assert.Equal("si", MilleUtils.GetValue(apss, "RicettaDemat/PrelievoDomiciliare"));
            Assert.Equal("1200A0000001", MilleUtils.GetValue(apss, "RicettaDemat/Nre"));
            Assert.Equal(2, MilleUtils.GetOccurrences(apss, "RicettaDemat/ElencoPrescrizioni/Prescrizione"));
            // Both successful conversions must log nothing. The failure cases below rely on this,
            // because they read the log from index 0.
            Assert.Empty(log);

            // An unmanaged project returns an empty string and logs an error instead of throwing.
            // Truncated input XML does the same with another message, which lands at index 1.
            Assert.Equal(string.Empty, AsyncRed("TOSCANA", MwPrescriptionPre()));
            Assert.Equal(LogLevel.Error + "|problemi nel recupero dati ricetta rossa: progetto TOSCANA non gestito", log[0]);
            Assert.Equal(string.Empty, AsyncRed("VENETO", "<Publ_Impegnativa><rotta>"));
            Assert.StartsWith(LogLevel.Error + "|fallita modify xml mw prescription", log[1]);
        }

        [Fact]
        public void ExternalPrescriptions_OnTheirOwn()
        {
            // The APSS post-transform XML is built once and fed to both regional conversions
            // below.
            string post = MilleUtils.GetMwPrescriptionPost("APSS", MwPrescriptionPre(), null, null, BeansTests.NewPractitioner(), BeansTests.NewPractitioner()).InnerXml;

            var apss = Doc(DEMAT_BASE.APSS_GetXmlExternalPrescription(post, MilleUtils.GetXsl("MW_PUBL_IMPEGNATIVA_to_DEMAT_APSS"), new Dictionary<string, string>(), Log));
            // Without a PrelievoDomiciliare parameter, the APSS output yields an empty value for
            // that element.
            Assert.Equal(string.Empty, MilleUtils.GetValue(apss, "RicettaDemat/PrelievoDomiciliare"));
            // Input that is not XML yields an empty string and exactly one error entry, starting
            // with "eccezione:"; Assert.Single also checks the count.
            Assert.Equal(string.Empty, DEMAT_BASE.APSS_GetXmlExternalPrescription("non xml", MilleUtils.GetXsl("MW_PUBL_IMPEGNATIVA_to_DEMAT_APSS"), new Dictionary<string, string> { { "PrelievoDomiciliare", "SI" } }, Log));
            Assert.StartsWith(LogLevel.Error + "|eccezione:", Assert.Single(log));

            var files = new List<string>();
            // The certificate is loaded from the embedded fse resource, the same key name Decrypt
            // uses below, so the encrypted CodiceAss can be read back.
            var cert = new X509Certificate2(Eu.Teltaza.MilleCommons.Resources.Properties.Resources.fse);
            // The last delegate records the name of each file the conversion asks to write;
            // exactly two are expected, in this order.
            var veneto = Doc(DEMAT_BASE.VENETO_GetXmlExternalPrescription(post, MilleUtils.GetXsl("MW_PUBL_IMPEGNATIVA_to_DEMAT_DOGE"), cert, Log, (t, f, o) => files.Add(f)));
            Assert.Equal("RSSMRA80A01H501U", MilleUtilsTests.Decrypt("fse", MilleUtils.GetValue(veneto, "InvioPrescrittoRichiesta/CodiceAss")));
            Assert.Equal(new[] { "SOGEI/XML_MW_DEMAT.xml", "SOGEI/XML_DOGE_DEMAT.xml" }, files);
        }

        [Fact]
        public void NonSsnCancellationRequest_CodesAndPin()
        {
            // A minimal cancellation document that holds only the three codes the request reads:
            // the prescription nrbe, the sending doctor's fiscal code and the patient's.
            const string cancellation = "<Publ_Cancellazione><Elenco_impegnative><IMPEGNATIVA><nrbe>1900B0000001</nrbe></IMPEGNATIVA></Elenco_impegnative>"
                + "<Intestazione><MEDICO_INVIANTE><MMG><PERSONA><codice_fiscale>VRDGPP70A01H501X</codice_fiscale></PERSONA></MMG></MEDICO_INVIANTE></Intestazione>"
                + "<Elenco_pazienti><PAZIENTE><PERSONA><codice_fiscale>RSSMRA80A01H501U</codice_fiscale></PERSONA></PAZIENTE></Elenco_pazienti></Publ_Cancellazione>";
            // With no certificate, the PIN is returned exactly as given.
            var plain = DEMAT_BASE.GetMefDematNonSsnCancellationRequest(cancellation, "1234", null);
            Assert.Equal("1900B0000001", plain.nrbe);
            Assert.Equal("VRDGPP70A01H501X", plain.cfMedico);
            Assert.Equal("RSSMRA80A01H501U", plain.codicePaziente);
            Assert.Equal("1234", plain.pinCode);

            var sogei = new X509Certificate2(Eu.Teltaza.MillePatients.Properties.Resources.SanitelCF);
            // With a certificate, the PIN comes back encrypted and is decrypted with the matching
            // SanitelCF resource. An empty PIN gives null rather than an encrypted empty value.
            Assert.Equal("1234", MilleUtilsTests.Decrypt("SanitelCF", DEMAT_BASE.GetMefDematNonSsnCancellationRequest(cancellation, "1234", sogei).pinCode));
            Assert.Null(DEMAT_BASE.GetMefDematNonSsnCancellationRequest(cancellation, "", sogei).pinCode);
        }

        [Fact]
        public void MefAndReminderStylesheets_GiveRicettaDematAndAPdf()
        {
            var post = MilleUtils.GetMwPrescriptionPost("MEF", MwPrescriptionPre(), null, BeansTests.NewPractitioner(), BeansTests.NewPractitioner(), BeansTests.NewPractitioner());
            // Running the MEF post-transform through the MEF stylesheet with no parameters gives
            // the RicettaDemat document checked below.
            var ricetta = Doc(MilleUtils.TransformXml(post.InnerXml, MilleUtils.GetXsl("MW_PUBL_IMPEGNATIVA_to_DEMAT_MEF"), null));

            Assert.Equal("VRDGPP70A01H501X", MilleUtils.GetValue(ricetta, "RicettaDemat/CfMedico1"));
            Assert.Equal(string.Empty, MilleUtils.GetValue(ricetta, "RicettaDemat/CfMedico2"));
            Assert.Equal("RSSMRA80A01H501U", MilleUtils.GetValue(ricetta, "RicettaDemat/CodiceAssNoCript"));
            Assert.Equal("ROSSI MARIO", MilleUtils.GetValue(ricetta, "RicettaDemat/CognNome"));
            Assert.Equal("120", MilleUtils.GetValue(ricetta, "RicettaDemat/CodRegione"));
            Assert.Equal("1", MilleUtils.GetValue(ricetta, "RicettaDemat/NonEsente"));
            // Nre and DispReg each occur once before any NRE is assigned; Nre gets its value
            // further down.
            Assert.Equal(1, MilleUtils.GetOccurrences(ricetta, "RicettaDemat/Nre"));
            Assert.Equal(1, MilleUtils.GetOccurrences(ricetta, "RicettaDemat/DispReg"));
            // The indexes are one-based positions: the first line is the exam code, and the second
            // is the drug with quantity 2.
            Assert.Equal("90.62.2", MilleUtils.GetValue(ricetta, "RicettaDemat/ElencoPrescrizioni/Prescrizione[1]/CodProdPrest"));
            Assert.Equal("TACHIPIRINA 500MG", MilleUtils.GetValue(ricetta, "RicettaDemat/ElencoPrescrizioni/Prescrizione[2]/DescrProdPrest"));
            Assert.Equal("2", MilleUtils.GetValue(ricetta, "RicettaDemat/ElencoPrescrizioni/Prescrizione[2]/Quantita"));

            // The reminder stylesheet prints the NRE, so it is set on the RicettaDemat before
            // transforming, and the FO text is then checked for it.
            MilleUtils.SetValue(ricetta, "RicettaDemat/Nre", "1200A0000001");
            string fo = MilleUtils.TransformXml(ricetta.InnerXml, MilleUtils.GetXsl("DEMAT_MEF_to_PROMEMORIA"), null);
            Assert.StartsWith("<fo:root", fo);
            Assert.Contains("NRE: 1200A0000001", fo);
            // Rendering returns base64, and the decoded bytes must begin with the PDF signature.
            var pdf = Convert.FromBase64String(MilleUtils.PdfRenderBase64(MilleUtilsTests.XmlCopy, fo));
            Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
        }
    }
}
