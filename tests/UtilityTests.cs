/*
 * Tests the MilleUtils helpers: XML path reading and writing, string helpers, XSLT with compiled
 * stylesheets, RSA encryption, Code 128 encoding, building the prescription post and PDF
 * rendering. Certificates are loaded from the certs folder with an empty password and an
 * exportable key, so Decrypt can read with the private key what EncryptBase64 produced with the
 * matching public certificate from resources. XmlCopy is an identity stylesheet, letting the FO
 * input reach the PDF renderer unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Eu.Teltaza.MilleCommons.Beans;
using Eu.Teltaza.MilleCommons.Utility;
using Xunit;

namespace Mille.Tests
{
    public class MilleUtilsTests
    {
        /// <summary> The stand-in certificate with its private key, from stubs/certs </summary>
        internal static X509Certificate2 StandInCertificate(string name) =>
            new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "certs", name + ".pfx"), string.Empty, X509KeyStorageFlags.Exportable);

        /// <summary>
        /// false selects PKCS#1 v1.5 padding instead of OAEP, so the round trip only works if
        /// EncryptBase64 pads the same way.
        /// </summary>
        internal static string Decrypt(string name, string base64) =>
            Encoding.UTF8.GetString(((RSACryptoServiceProvider)StandInCertificate(name).PrivateKey).Decrypt(Convert.FromBase64String(base64), false));

        private static XmlDocument Doc(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        [Fact]
        public void SetValueAndGetValue_OnExistingAndMissingPaths()
        {
            var doc = Doc("<R><Elenco><F><n>a</n></F><F><n>b</n></F></Elenco></R>");
            // SetValue overwrites a node chosen by a 1-based index. It also creates each missing
            // element on a path, since Intestazione/MEDICO/codice_fiscale did not exist.
            MilleUtils.SetValue(doc, "R/Elenco/F[2]/n", "B");
            MilleUtils.SetValue(doc, "R/Intestazione/MEDICO/codice_fiscale", "CF");

            Assert.Equal("B", MilleUtils.GetValue(doc, "R/Elenco/F[2]/n"));
            Assert.Equal("a", MilleUtils.GetValue(doc, "R/Elenco/F[1]/n"));
            Assert.Equal("CF", MilleUtils.GetValue(doc, "R/Intestazione/MEDICO/codice_fiscale"));
            // A missing path reads as an empty string, not null, and counts 0 occurrences.
            Assert.Equal(string.Empty, MilleUtils.GetValue(doc, "R/Manca"));
            Assert.Equal(2, MilleUtils.GetOccurrences(doc, "R/Elenco/F"));
            Assert.Equal(0, MilleUtils.GetOccurrences(doc, "R/Elenco/G"));
            // The string overload returns the modified XML as text.
            Assert.Equal("<R><x><y>1</y></x></R>", MilleUtils.SetValue("<R/>", "R/x/y", "1"));
            Assert.Equal("R", MilleUtils.DocumentElement("<R><x/></R>"));
        }

        [Fact]
        public void StringHelpers()
        {
            Assert.True(MilleUtils.OnlyHexInString("3C52"));
            Assert.False(MilleUtils.OnlyHexInString("<R/>"));
            // An empty string is not treated as hex.
            Assert.False(MilleUtils.OnlyHexInString(""));
            // Characters not allowed in XML 1.0, such as U+0001 and U+000B, are removed.
            Assert.Equal("<a>xy</a>", MilleUtils.RemoveXmlInvalidChar("<a>x\u0001y\u000B</a>"));
            Assert.Equal("Maria Grazia", MilleUtils.CapitalizeWords("MARIA GRAZIA", false));
            // With true only the first word keeps its capital.
            Assert.Equal("Maria grazia", MilleUtils.CapitalizeWords("MARIA GRAZIA", true));
            // The child name is matched ignoring case under the node the XPath selects; null when
            // that node is missing.
            Assert.Equal("x", MilleUtils.GetCaseInsensitiveXmlNode(Doc("<R><Invio><codiceASS>x</codiceASS></Invio></R>"), "//Invio", "CodiceAss").InnerText);
            Assert.Null(MilleUtils.GetCaseInsensitiveXmlNode(Doc("<R/>"), "//Invio", "CodiceAss"));
        }

        [Fact]
        public void TransformXml_WithCompiledStylesheet()
        {
            var serializer = new XmlSerializer(typeof(PrescriptionData));
            var text = new StringWriter();
            // The serialized bean is the input for the compiled stylesheet looked up by name.
            serializer.Serialize(text, BeansTests.NewPrescription());

            var result = Doc(MilleUtils.TransformXml(text.ToString(), MilleUtils.GetXsl("MW_PUBL_IMPEGNATIVA_OBJ_to_XML"), null));
            Assert.Equal("90.62.2", MilleUtils.GetValue(result, "Publ_Impegnativa/Elenco_prescrizioni_accertamenti/PRESCRIZIONE_ACCERTAMENTO/codice_nomenclatore_tariffario"));
            // The attribute predicate picks the row whose io_id_prescrizione is F1.
            Assert.Equal("2", MilleUtils.GetValue(result, "Publ_Impegnativa/Elenco_impegnative/IMPEGNATIVA/RIGA_IMPEGNATIVA[@io_id_prescrizione='F1']/quantita"));
            // An unknown stylesheet name throws TypeLoadException.
            Assert.Throws<TypeLoadException>(() => MilleUtils.GetXsl("NON_ESISTE"));
        }

        [Fact]
        public void EncryptBase64_DecryptsWithTheStandInPrivateKey()
        {
            var cert = new X509Certificate2(Eu.Teltaza.MilleCommons.Resources.Properties.Resources.fse);
            // Only the public key encrypts; decrypting with the private key of the same-named pfx
            // shows the pair matches.
            string encrypted = MilleUtils.EncryptBase64((RSACryptoServiceProvider)cert.PublicKey.Key, "RSSMRA80A01H501U");
            Assert.Equal("RSSMRA80A01H501U", Decrypt("fse", encrypted));
        }

        [Fact]
        public void Code128_SetCForDigitsAndSetBWhenNeeded()
        {
            // start C (105), 12, checksum (105 + 12) % 103 = 14, stop (106)
            Assert.Equal("Í,.Î", MilleUtils.Code128("12", MilleUtils.C128StartType.C));
            // The test expects "Ï" absent for the even-length all-digit input and present once a
            // letter follows or an odd digit count remains.
            Assert.DoesNotContain("Ï", MilleUtils.Code128("120000", MilleUtils.C128StartType.C));
            Assert.Contains("Ï", MilleUtils.Code128("1200A", MilleUtils.C128StartType.C));
            Assert.Contains("Ï", MilleUtils.Code128("12000", MilleUtils.C128StartType.C));
            // start B (104), 'A' = 33, checksum (104 + 33) % 103 = 34, stop
            Assert.Equal("ÌAB" + "Î", MilleUtils.Code128("A", MilleUtils.C128StartType.B));
        }

        [Fact]
        public void MwPrescriptionPost_HoldsTheThreePractitioners()
        {
            // The three practitioners fill MEDICO_TITOLARE, MEDICO_INVIANTE and
            // MEDICO_INTESTATARIO under Intestazione. The dictionary supplies SOFTWARE_INVIANTE
            // fields and the project id goes to progetto.
            var post = MilleUtils.GetMwPrescriptionPost("MEF", "<Publ_Impegnativa><Elenco_impegnative/></Publ_Impegnativa>",
                new Dictionary<string, string> { { "VersioneSoftware", "9.1" } },
                BeansTests.NewPractitioner("TITOLARE00000000"), BeansTests.NewPractitioner("FIRMATARIO000000"), BeansTests.NewPractitioner("INTESTATARIO0000"));

            Assert.Equal("TITOLARE00000000", MilleUtils.GetValue(post, "Publ_Impegnativa/Intestazione/MEDICO_TITOLARE/MMG/PERSONA/codice_fiscale"));
            Assert.Equal("FIRMATARIO000000", MilleUtils.GetValue(post, "Publ_Impegnativa/Intestazione/MEDICO_INVIANTE/MMG/PERSONA/codice_fiscale"));
            Assert.Equal("INTESTATARIO0000", MilleUtils.GetValue(post, "Publ_Impegnativa/Intestazione/MEDICO_INTESTATARIO/MMG/PERSONA/codice_fiscale"));
            // The ASL code comes from the practitioner built by BeansTests.NewPractitioner.
            Assert.Equal("201", MilleUtils.GetValue(post, "Publ_Impegnativa/Intestazione/MEDICO_INVIANTE/MMG/codice_asl"));
            Assert.Equal("9.1", MilleUtils.GetValue(post, "Publ_Impegnativa/Intestazione/SOFTWARE_INVIANTE/versione"));
            Assert.Equal("MEF", MilleUtils.GetValue(post, "Publ_Impegnativa/Intestazione/progetto"));

            // With null practitioners no MEDICO_TITOLARE node is added.
            var noDoctor = MilleUtils.GetMwPrescriptionPost("MEF", "<P/>", null, null, null, null);
            Assert.Equal(0, MilleUtils.GetOccurrences(noDoctor, "P/Intestazione/MEDICO_TITOLARE"));
        }

        internal const string XmlCopy = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template match='@*|node()'><xsl:copy><xsl:apply-templates select='@*|node()'/></xsl:copy></xsl:template></xsl:stylesheet>";

        [Fact]
        public void PdfRenderBase64_GivesAPdf()
        {
            // Minimal FO document: one A4 page master and one block in the region body.
            const string fo = "<fo:root xmlns:fo='http://www.w3.org/1999/XSL/Format'><fo:layout-master-set><fo:simple-page-master master-name='A4' page-height='29.7cm' page-width='21cm'><fo:region-body/></fo:simple-page-master></fo:layout-master-set>"
                + "<fo:page-sequence master-reference='A4'><fo:flow flow-name='xsl-region-body'><fo:block>Promemoria</fo:block></fo:flow></fo:page-sequence></fo:root>";
            var pdf = Convert.FromBase64String(MilleUtils.PdfRenderBase64(XmlCopy, fo));
            // The decoded output must start with the PDF header "%PDF".
            Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
            // An fo:root without page masters or page sequences fails with
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => MilleUtils.PdfRenderBase64(XmlCopy, "<fo:root xmlns:fo='http://www.w3.org/1999/XSL/Format'/>"));
        }
    }
}
