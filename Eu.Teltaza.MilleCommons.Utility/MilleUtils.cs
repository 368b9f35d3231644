/*
 * Shared helpers for the prescription plug-ins. They cover XML editing by path, running compiled
 * stylesheets, RSA encryption, Code 128 strings, choice dialogs and PDF rendering. SetValue is the
 * building block for the MW header methods, which add project, sending software and practitioner
 * sections under the root's Intestazione element. The static log delegates are set by the host
 * program; they are consulted only by the non-throwing software-sender step, and only when set.
 * PdfRenderBase64 depends on an external fop command and a writable temporary folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using Eu.Teltaza.Mille.LSTP.MW_PUBL_IMPEGNATIVA_OBJ_to_XML;
using Eu.Teltaza.MilleCommons.Beans;
using Eu.Teltaza.MilleCommons.Beans.Beans;

namespace Eu.Teltaza.MilleCommons.Utility
{
    /// <summary>
    /// Funzioni di utilità comuni: xml, trasformazioni, cifratura, codici a barre, dialoghi e stampa del promemoria
    /// </summary>
    public static class MilleUtils
    {
        public static LogExFunction DelegateLogFunction { get; set; }

        public static LogFileFunction DelegateLogFileFunction { get; set; }

        #region XML
        /// <summary>
        /// Tipo del foglio di stile compilato (assembly Eu.Teltaza.Mille.LSTP) con il nome indicato
        /// </summary>
        public static Type GetXsl(string xslName)
        {
            // The type name is built as namespace, then the name twice; for example, "X" is looked
            // up as "Eu.Teltaza.Mille.LSTP.X.X". throwOnError is true, so an unknown name throws
            // instead of returning null.
            return typeof(MW_PUBL_IMPEGNATIVA_OBJ_to_XML).Assembly.GetType("Eu.Teltaza.Mille.LSTP." + xslName + "." + xslName, true);
        }

        public static string TransformXml(string xml, Type xsl, XmlResolver resolver)
        {
            var transform = new XslCompiledTransform();
            transform.Load(xsl);
            // OutputSettings on a loaded transform is read-only, so it is cloned before dropping
            // the XML declaration. The output can then be parsed again or embedded as a fragment.
            var settings = transform.OutputSettings.Clone();
            settings.OmitXmlDeclaration = true;
            var result = new StringBuilder();
            using (var reader = XmlReader.Create(new StringReader(xml)))
            using (var writer = XmlWriter.Create(result, settings))
            {
                // The resolver is handed to the transform for documents the stylesheet opens while
                // running. Callers may pass null, as GetXmlExternalPrescription does.
                transform.Transform(reader, null, writer, resolver);
            }
            return result.ToString();
        }

        /// <summary>
        /// Imposta il testo del nodo al percorso indicato (es. "Radice/Nodo/Figlio[2]"), creando i nodi che mancano
        /// </summary>
        public static XmlDocument SetValue(XmlDocument xmlDocument, string path, string value)
        {
            // Each step is evaluated as XPath relative to the node reached so far, starting from
            // the document itself. The first step must therefore name the root element.
            XmlNode node = xmlDocument;
            foreach (var step in path.Trim('/').Split('/'))
            {
                var child = node.SelectSingleNode(step);
                if (child == null)
                {
                    // A missing step is created using only the name before any '['. Given
                    // "Radice/Nodo/Figlio[2]" with no Figlio at all, one new Figlio is appended,
                    // and it is the first, not the second. A predicate such as [@a='1'] is not
                    // reproduced on the new element either.
                    child = xmlDocument.CreateElement(step.Split('[')[0]);
                    node.AppendChild(child);
                }
                node = child;
            }
            // InnerText replaces all existing children of the final node. A null value is written
            // as empty text.
            node.InnerText = value ?? string.Empty;
            return xmlDocument;
        }

        public static string SetValue(string xml, string path, string value)
        {
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);
            return SetValue(xmlDocument, path, value).InnerXml;
        }

        /// <summary>
        /// Testo del nodo al percorso indicato, stringa vuota se il nodo manca
        /// </summary>
        public static string GetValue(XmlDocument xmlDocument, string path)
        {
            // A missing node and an empty node both give "", so callers cannot tell them apart.
            return xmlDocument.SelectSingleNode(path)?.InnerText ?? string.Empty;
        }

        public static int GetOccurrences(XmlDocument xmlDocument, string path)
        {
            // Gives 0 when nothing matches, so it can be summed directly, as
            // IsThisDematPrescriptionAllowed does.
            return xmlDocument.SelectNodes(path).Count;
        }

        public static string DocumentElement(string xml)
        {
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);
            return xmlDocument.DocumentElement.Name;
        }

        /// <summary>
        /// Primo nodo sotto nodePath il cui nome corrisponde a nodeName senza distinguere maiuscole e minuscole
        /// </summary>
        public static XmlNode GetCaseInsensitiveXmlNode(XmlDocument xmlDocument, string nodePath, string nodeName)
        {
            // Only descendants of the node at nodePath are searched, not that node itself. They
            // are searched in document order, and LocalName ignores any namespace prefix. The
            // result is null when nodePath selects nothing or no descendant matches.
            return xmlDocument.SelectSingleNode(nodePath)?.SelectNodes(".//*").Cast<XmlNode>()
                .FirstOrDefault(node => string.Equals(node.LocalName, nodeName, StringComparison.OrdinalIgnoreCase));
        }

        public static string RemoveXmlInvalidChar(string xml)
        {
            // Characters are tested one at a time, so both halves of a surrogate pair are dropped
            // along with the control characters XML cannot hold.
            return new string(xml.Where(XmlConvert.IsXmlChar).ToArray());
        }
        #endregion

        #region Stringhe
        public static bool OnlyHexInString(string text)
        {
            // \A and \z anchor the whole string, with no allowance for a trailing newline. Null or
            // empty text gives false.
            return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, @"\A[0-9a-fA-F]+\z");
        }

        /// <summary>
        /// Iniziali maiuscole e il resto minuscolo, in tutte le parole o solo nella prima
        /// </summary>
        public static string CapitalizeWords(string text, bool onlyFirstWord)
        {
            // The whole text is lowercased first, using the current culture. Splitting on single
            // spaces keeps empty entries for runs of spaces, so the original spacing survives the
            // join.
            var words = text.ToLower().Split(' ');
            // With onlyFirstWord only index 0 is capitalised. For example, "mARIO ROSSI" becomes
            // "Mario rossi", or "Mario Rossi" when every word is capitalised.
            for (int i = 0; i < words.Length && (i == 0 || !onlyFirstWord); i++)
            {
                if (words[i].Length > 0)
                    words[i] = char.ToUpper(words[i][0]) + words[i].Substring(1);
            }
            return string.Join(" ", words);
        }
        #endregion

        #region Cifratura e codici a barre
        /// <summary>
        /// Cifra il testo con la chiave pubblica (RSA PKCS#1) e lo restituisce in base64
        /// </summary>
        public static string EncryptBase64(RSACryptoServiceProvider key, string text)
        {
            // The false argument selects PKCS#1 v1.5 padding. This limits the UTF-8 input to the
            // key size in bytes minus 11, which is 245 bytes for a 2048-bit key.
            return Convert.ToBase64String(key.Encrypt(Encoding.UTF8.GetBytes(text), false));
        }

        public enum C128StartType { A, B, C }

        /// <summary>
        /// Stringa per il font Code 128: start, simboli, checksum e stop. Un carattere che il set
        /// di partenza non codifica compare come "Ï".
        /// </summary>
        public static string Code128(string text, C128StartType startType)
        {
            // Code 128 start symbols are values 103, 104 and 105 for sets A, B and C, so the
            // enum's order must match them.
            var values = new List<int> { 103 + (int)startType };
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (startType == C128StartType.C)
                {
                    // Set C encodes two digits per symbol; for example, "1234" gives 12 then 34.
                    // The index always advances by two here, and a pair that is not two digits
                    // becomes -1.
                    bool pair = i + 1 < text.Length && char.IsDigit(c) && char.IsDigit(text[i + 1]);
                    values.Add(pair ? int.Parse(text.Substring(i, 2)) : -1);
                    i++;
                }
                else if (startType == C128StartType.B)
                    values.Add(c >= 32 && c <= 127 ? c - 32 : -1);
                else
                    values.Add(c >= 32 && c <= 95 ? c - 32 : c < 32 ? c + 64 : -1);
            }
            // The checksum is the start value plus each symbol's value times its position, modulo
            // 103. For start B with "AB": 104 + 1×33 + 2×34 = 205, and 205 mod 103 = 102. Symbols
            // that could not be encoded count as 0.
            int checksum = values[0];
            for (int i = 1; i < values.Count; i++)
                checksum += i * Math.Max(values[i], 0);
            values.Add(checksum % 103);
            values.Add(106);
            // Values below 95 shift by 32 into printable ASCII, so 0 becomes a space. Higher
            // values shift by 100; for example, start B 104 becomes char 204 and stop 106 becomes
            // char 206.
            return new string(values.Select(v => v < 0 ? 'Ï' : (char)(v < 95 ? v + 32 : v + 100)).ToArray());
        }
        #endregion

        #region Prescrizione MW
        /// <summary>
        /// Prescrizione MW "post": la "pre" con l'intestazione (progetto, software inviante, medici titolare, inviante e intestatario)
        /// </summary>
        public static XmlDocument GetMwPrescriptionPost(string projectId, string xmlMwPrescriptionPre, Dictionary<string, string> regionalParameters, Practitioner titolareAssistito, Practitioner firmatarioRicetta, Practitioner intestatarioRicetta)
        {
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xmlMwPrescriptionPre);
            // The root name is read from the document itself, so the same paths work whatever the
            // MW root is called. Any missing Intestazione elements are created by SetValue.
            SetValue(xmlDocument, xmlDocument.DocumentElement.Name + "/Intestazione/progetto", projectId);
            AddSoftwareInvianteToMwPrescriptionXd_SAFE(xmlDocument, regionalParameters);
            AddProfessionistaToXdMwPrescription(xmlDocument, titolareAssistito, "MEDICO_TITOLARE", "medico titolare del paziente");
            AddProfessionistaToXdMwPrescription(xmlDocument, firmatarioRicetta, "MEDICO_INVIANTE", "medico che firma e invia la prescrizione");
            AddProfessionistaToXdMwPrescription(xmlDocument, intestatarioRicetta, "MEDICO_INTESTATARIO", "medico intestatario dell'NRE della prescrizione");
            return xmlDocument;
        }

        /// <summary>
        /// Scrive il professionista in radice/Intestazione/TIPO/MMG/PERSONA
        /// </summary>
        public static void AddProfessionistaToXdMwPrescription(XmlDocument xmlDocument, Practitioner practitioner, string type, string description)
        {
            // A null practitioner leaves its section out entirely rather than writing empty
            // fields.
            if (practitioner == null)
                return;
            // Each role (MEDICO_TITOLARE, MEDICO_INVIANTE, MEDICO_INTESTATARIO) gets its own
            // branch under Intestazione. Null practitioner fields are written as empty text.
            string path = xmlDocument.DocumentElement.Name + "/Intestazione/" + type;
            SetValue(xmlDocument, path + "/descrizione", description);
            SetValue(xmlDocument, path + "/MMG/PERSONA/codice_fiscale", practitioner.CodiceFiscale);
            SetValue(xmlDocument, path + "/MMG/PERSONA/cognome", practitioner.Cognome);
            SetValue(xmlDocument, path + "/MMG/PERSONA/nome_persona", practitioner.Nome);
            SetValue(xmlDocument, path + "/MMG/codice_regionale", practitioner.CodiceRegionale);
            SetValue(xmlDocument, path + "/MMG/codice_regione", practitioner.CodiceRegione);
            SetValue(xmlDocument, path + "/MMG/codice_asl", practitioner.CodiceAsl);
            SetValue(xmlDocument, path + "/MMG/codice_struttura", practitioner.CodiceStrutturaSanitaria);
            SetValue(xmlDocument, path + "/MMG/tipo_utente", practitioner.Tipo.ToString());
        }

        /// <summary>
        /// Scrive il software inviante in radice/Intestazione/SOFTWARE_INVIANTE; non solleva eccezioni
        /// </summary>
        public static XmlDocument AddSoftwareInvianteToMwPrescriptionXd_SAFE(XmlDocument xmlDocument, Dictionary<string, string> regionalParameters)
        {
            // Any failure, such as a document with no root element, is only logged as a warning,
            // and only if DelegateLogFunction is set. The document is returned as it stands,
            // possibly with just the nome written.
            try
            {
                string path = xmlDocument.DocumentElement.Name + "/Intestazione/SOFTWARE_INVIANTE";
                string version = regionalParameters?.GetParameter("VersioneSoftware");
                SetValue(xmlDocument, path + "/nome", "Mille");
                // The VersioneSoftware regional parameter wins. Otherwise this library's four-part
                // assembly version is sent.
                SetValue(xmlDocument, path + "/versione", string.IsNullOrEmpty(version) ? typeof(MilleUtils).Assembly.GetName().Version.ToString() : version);
            }
            catch (Exception ex)
            {
                DelegateLogFunction?.Invoke("software inviante non aggiunto: " + ex.Message, LogLevel.Warn, nameof(MilleUtils), ex);
            }
            return xmlDocument;
        }
        #endregion

        #region Dialoghi e stampa
        /// <summary>
        /// Chiede all'utente cosa fare della prescrizione secondo la scelta proposta dal server
        /// </summary>
        public static DialogManagerActionType DialogManagerOnProcessPrescriptionResponse(AsyncQueueManagementChoiceType choiceType, string message, Dictionary<string, object> sessionParameters, string projectId, bool fasciaC)
        {
            // Button labels and actions are kept as pairs in one list. The button index the dialog
            // returns is therefore the list index of the chosen action.
            var options = new List<KeyValuePair<string, DialogManagerActionType>>();
            void Add(string text, DialogManagerActionType action) => options.Add(new KeyValuePair<string, DialogManagerActionType>(text, action));
            switch (choiceType)
            {
                case AsyncQueueManagementChoiceType.Success_Option_Steady:
                case AsyncQueueManagementChoiceType.Success_Option_Force:
                    Add("Stampa il promemoria", DialogManagerActionType.Don_t_Send_Prescription_AND_Just_Print_It);
                    Add("Non stampare", DialogManagerActionType.Don_t_Send_Prescription);
                    break;
                case AsyncQueueManagementChoiceType.Option_Rejection:
                    Add("Annulla la prescrizione", DialogManagerActionType.Don_t_Send_Prescription);
                    break;
                case AsyncQueueManagementChoiceType.Option_Rejection_Force:
                case AsyncQueueManagementChoiceType.Option_Rejection_Error_Force_To_Red:
                case AsyncQueueManagementChoiceType.Option_Rejection_Error_Force_To_Red_Do_Red_Later:
                case AsyncQueueManagementChoiceType.Option_Rejection_Error_Force_To_Red_Print_Now_Send_Later:
                    Add("Stampa come ricetta rossa", DialogManagerActionType.Print_Red);
                    Add("Annulla la prescrizione", DialogManagerActionType.Don_t_Send_Prescription);
                    break;
                case AsyncQueueManagementChoiceType.Option_Connection_Error_Suspend_Prescription:
                case AsyncQueueManagementChoiceType.Option_Connection_Error_Do_Red_Later:
                    Add("Riprova l'invio", DialogManagerActionType.Send_Prescription);
                    Add("Sospendi e invia più tardi", DialogManagerActionType.Don_t_Send_Prescription_BUT_Suspend_It);
                    Add("Annulla la prescrizione", DialogManagerActionType.Don_t_Send_Prescription);
                    break;
                default:
                    Add("Riprova l'invio", DialogManagerActionType.Send_Prescription);
                    Add("Stampa come ricetta rossa", DialogManagerActionType.Print_Red);
                    Add("Annulla la prescrizione", DialogManagerActionType.Don_t_Send_Prescription);
                    break;
            }
            // una ricetta non SSN (bianca) non diventa rossa
            if (fasciaC)
                options.RemoveAll(option => option.Value == DialogManagerActionType.Print_Red);

            // The labels are passed in list order after the Print_Red filter, so a removed option
            // shifts the later indexes consistently.
            TopMostMessageBox.Show(message, "Ricetta dematerializzata " + projectId, options.Select(option => option.Key).ToArray(), new bool[options.Count],
                string.Empty, false, out int selected, out bool _, string.Empty, 500, true);
            // An index outside the list throws ArgumentOutOfRangeException from the list indexer.
            return options[selected].Value;
        }

        /// <summary>
        /// XSL-FO in PDF (base64) con Apache FOP, dopo aver applicato il foglio di stile indicato (es. copia identica)
        /// </summary>
        public static string PdfRenderBase64(string xsl, string xslFo)
        {
            // Each call gets a fresh folder named by a GUID, so concurrent renders never share the
            // .fo or .pdf files. The finally block removes the folder whether rendering succeeds
            // or fails.
            string folder = Path.Combine(Path.GetTempPath(), "mille_fop_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // The xsl argument is the stylesheet applied first. The xslFo document is its
                // input, and the output is written to the .fo file with the stylesheet's own
                // output settings.
                var transform = new XslCompiledTransform();
                using (var xslReader = XmlReader.Create(new StringReader(xsl)))
                    transform.Load(xslReader);
                string foFile = Path.Combine(folder, "promemoria.fo"), pdfFile = Path.Combine(folder, "promemoria.pdf");
                using (var foReader = XmlReader.Create(new StringReader(xslFo)))
                using (var foWriter = XmlWriter.Create(foFile, transform.OutputSettings))
                    transform.Transform(foReader, foWriter);

                // With UseShellExecute false, "fop" must be found as an executable on the PATH.
                // Both file paths are quoted so temp folders containing spaces still work.
                var start = new ProcessStartInfo("fop", "-q -fo \"" + foFile + "\" -pdf \"" + pdfFile + "\"")
                {
                    UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true, CreateNoWindow = true
                };
                using (var fop = Process.Start(start))
                {
                    // Standard output is drained in the background while standard error is read to
                    // the end. Neither pipe can then fill up and stall fop before it exits.
                    fop.StandardOutput.ReadToEndAsync();
                    string errors = fop.StandardError.ReadToEnd();
                    fop.WaitForExit();
                    // A nonzero exit code or a missing PDF both raise an exception carrying fop's
                    // error output.
                    if (fop.ExitCode != 0 || !File.Exists(pdfFile))
                        throw new InvalidOperationException("fop: " + errors);
                }
                return Convert.ToBase64String(File.ReadAllBytes(pdfFile));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
        #endregion
    }
}
