/*
 * Reads one XML data file and, depending on the command, either lists the doctor's patients
 * through the MEF patients handler or sends or cancels a prescription through the DEMAT_MEF
 * plug-in. Each object is deserialized from the file's child element named after its type. The
 * plug-in gets its log delegates first, and is then called with Init, Main and Close in that
 * order. Its response codes are printed, and any returned reminder document is saved as a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Eu.Teltaza.MilleCommons.Beans;
using Eu.Teltaza.MilleDemat;
using Eu.Teltaza.MillePatients;

namespace Example
{
    /// <summary>
    /// Does the host's part: creates the demat plug-in, hands it the log delegates, Inits it and calls Main on a
    /// prescription read from a data file; lists the doctor's patients through PatientsFactory.
    /// </summary>
    public static class Program
    {
        private const string Usage = "Example.exe send FILE | cancel FILE NRE | cancel-bianca FILE NRBE | patients FILE";

        public static int Main(string[] args)
        {
            // && binds tighter than ||, so both "cancel" and "cancel-bianca" need three arguments
            // while the other commands need two; for example "cancel data.xml" has two and gets
            // the usage text with exit code 2.
            if (args.Length < 2 || args[0].StartsWith("cancel") && args.Length < 3)
            {
                Console.WriteLine(Usage);
                return 2;
            }
            // The doctor and credentials are read before the command branch because both the
            // patients path and the demat path use them.
            var data = XElement.Load(args[1]);
            var doctor = Read<Practitioner>(data);
            var credentials = Read<Credentials>(data);

            if (args[0] == "patients")
            {
                var handler = PatientsFactory.GetInstance("MEF");
                handler.DelegateLogFunction = Log;
                foreach (var patient in handler.GetPatientList(doctor, credentials, null))
                    Console.WriteLine(patient.CodiceFiscale + " " + patient.Cognome + " " + patient.Nome + " ASL " + patient.AslAssistenza?.Codice + " dal " + patient.DataSceltaMMG?.ToString("yyyy-MM-dd"));
                return 0;
            }

            // Every command except patients reads a PrescriptionData element, cancellations
            // included.
            var prescriptionData = Read<PrescriptionData>(data);
            var metadata = new PrescriptionMetadata { DataSetVersion = "2.1", RegionalParameters = new Dictionary<string, string>() };
            if (args[0] == "cancel" || args[0] == "cancel-bianca")
            {
                // Both cancel commands set the flag, but each fills only its own number field:
                // cancel fills the NRE field with ConcessoSSN "SI", cancel-bianca fills the NRBE
                // field with "NO", and the other field stays null.
                metadata.IsCancellation = true;
                metadata.ConcessoSSN = args[0] == "cancel" ? "SI" : "NO";
                metadata.NreForCancellation = args[0] == "cancel" ? args[2] : null;
                metadata.NrbeForCancellation = args[0] == "cancel" ? null : args[2];
            }
            else if (args[0] != "send")
            {
                Console.WriteLine(Usage);
                return 2;
            }

            // An unknown command has already returned 2 by this point, so only send and the two
            // cancel commands reach the plug-in.
            IDemat demat = new DEMAT_MEF();
            demat.DelegateLogFunction = Log;
            demat.DelegateLogFileFunction = LogFile;
            demat.Init("MEF", new Dictionary<string, object> { { "utenteCorrente", doctor } });
            // The one doctor from the file fills every actor role except the patient.
            var response = demat.Main(new PrescriptionDemat
            {
                Actors = new Actors { Paziente = Read<Patient>(data), UtenteCorrente = doctor, TitolareAssistito = doctor, FirmatarioRicetta = doctor, IntestatarioRicetta = doctor, CredenzialiPerDemat = credentials },
                PrescriptionMetadata = metadata,
                PrescriptionData = prescriptionData,
            }).ResponseMetadata;
            demat.Close();

            Console.WriteLine("Stato: " + response.Status + " (" + response.ServerResponseStatusType + ")");
            // A value that is null or empty leaves its line ending in ": ", which skips it; Info
            // is trimmed first, so whitespace-only Info is skipped too.
            foreach (var code in new[] { "NRE: " + response.ReturnedNre, "Codice di autenticazione: " + response.ReturnedAuthenticationCode, "NRBE: " + response.ReturnedNrbe, "PIN NRBE: " + response.ReturnedPinNrbe, "Note: " + response.Note, "Info: " + response.Info?.Trim() })
                if (!code.EndsWith(": "))
                    Console.WriteLine(code);
            if (!string.IsNullOrEmpty(response.XmlPrintStream))
            {
                var printStream = XElement.Parse(response.XmlPrintStream);
                // The name uses the NRE when it is present, otherwise the NRBE; the extension
                // comes from the print stream's type element, so NRE "A1" with type "pdf" gives
                // promemoria-A1.pdf.
                string file = "promemoria-" + (string.IsNullOrEmpty(response.ReturnedNre) ? response.ReturnedNrbe : response.ReturnedNre) + "." + (string)printStream.Element("type");
                File.WriteAllBytes(file, Convert.FromBase64String((string)printStream.Element("value")));
                Console.WriteLine("Promemoria: " + Path.GetFullPath(file));
            }
            return 0;
        }

        /// <summary> The element of the data file that holds an object of that type </summary>
        private static T Read<T>(XElement data) => (T)new XmlSerializer(typeof(T)).Deserialize(data.Element(typeof(T).Name).CreateReader());

        private static void Log(string text, LogLevel level, string logger, Exception ex)
        {
            // Only WARN, ERROR and FATAL reach standard error; every other level is dropped.
            if (level == LogLevel.ERROR || level == LogLevel.FATAL || level == LogLevel.WARN)
                Console.Error.WriteLine(level + " " + logger + ": " + text);
        }

        /// <summary> Request, response and work files go under log/ </summary>
        private static void LogFile(string text, string relFileName, bool overwrite)
        {
            string file = Path.Combine("log", relFileName);
            // Creates any subfolders named in relFileName and does nothing if they already exist.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Overwrite replaces the file's content; otherwise the text is appended followed by a
            // newline.
            if (overwrite)
                File.WriteAllText(file, text);
            else
                File.AppendAllText(file, text + Environment.NewLine);
        }
    }
}
