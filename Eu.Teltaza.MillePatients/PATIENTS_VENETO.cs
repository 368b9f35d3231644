/*
 * Queries a regional FHIR server for a general practitioner's patients and for a single patient,
 * and maps FHIR Patient resources to PatientFull. Each query uses the forced endpoint when one is
 * given, otherwise the configured one. It then either deserializes a forced XML response or calls
 * FhirManager.FhirServiceSearchCore with the SAML token, certificate, timeout and this handler's
 * log delegates. Exemptions are handed to a PATIENTS_MEF instance that shares the same log
 * delegates. GetPatientIdList builds on GetPatientList and keys its result by fiscal code.
 */
using Eu.Teltaza.MilleCommons.Beans;
using Eu.Teltaza.MilleCommons.FhirManager;
using Eu.Teltaza.MilleCommons.Utility;
using Hl7.Fhir.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Patient = Hl7.Fhir.Model.Patient;

namespace Eu.Teltaza.MillePatients
{
    public class PATIENTS_VENETO : PatientsHandler
    {
        /// <summary> Server FHIR regionale (impostazione PazientiVenetoFHIR) </summary>
        private string _Patient_Endpoint => ConfigurationsProvider.PazientiVenetoFHIR;

        /// <summary> Pazienti che hanno il medico (codice fiscale in coda) come medico di base </summary>
        private const string _Patient_Uri = "general-practitioner:identifier=" + FHIRConstants._Identifier_CodiceFiscale + "|";

        /// <summary> Pazienti soggetto di un piano di cura di presa in carico non annullato </summary>
        private const string _Patient_Param_InstanceOf_Definition = "_has:CarePlan:subject:definition=PlanDefinition/presa-in-carico-mmg";

        /// <summary>
        /// Operazione Get Patients
        /// </summary>
        /// <param name="forcedResponseForDebug">Parametro per debug: se valorizzato, viene usato come messaggio di risposta alla chiamata</param>
        [Obsolete("metodo mantenuto per retrocompatibilità, utilizzare la nuova firma di GetPatientList", false)]
        public override List<PatientFull> GetPatientList(IPractitioner titolare, ICredentials cred, System.Security.Cryptography.X509Certificates.X509Certificate2 authCert, string forcedEndpoint, string forcedResponseForDebug = "")
        {
            // Passes 0 as timeout, so the newer overload applies its 30000 ms default, and leaves
            // tokenSAML null.
            return GetPatientList(titolare, cred, authCert, 0, forcedEndpoint, forcedResponseForDebug);
        }

        /// <summary>
        /// Operazione Get Patients
        /// </summary>
        /// <param name="forcedResponseForDebug">Parametro per debug: se valorizzato, viene usato come messaggio di risposta alla chiamata</param>
        public override List<PatientFull> GetPatientList(IPractitioner titolare, ICredentials cred, System.Security.Cryptography.X509Certificates.X509Certificate2 authCert, int timeout = 0, string forcedEndpoint = "", string forcedResponseForDebug = "", string tokenSAML = null)
        {
            string endpoint = !string.IsNullOrWhiteSpace(forcedEndpoint) ? forcedEndpoint : _Patient_Endpoint;
            // The search carries two criteria: the titolare's fiscal code as the patient's
            // general-practitioner identifier, and a CarePlan with the presa-in-carico-mmg
            // definition that has the patient as its subject.
            string[] requestUris = new string[2] { _Patient_Uri + titolare.CodiceFiscale, _Patient_Param_InstanceOf_Definition };
            // 0 means unset and becomes 30000 ms; any other value, negative included, is passed on
            // unchanged.
            timeout = timeout != 0 ? timeout : 30000;
            // A non-blank forcedResponseForDebug skips the network call entirely. It must be the
            // XML of a Bundle, or the cast fails.
            Bundle response = !string.IsNullOrWhiteSpace(forcedResponseForDebug) ? (Bundle)FhirManager.FhirXmlDeserialize(forcedResponseForDebug) : FhirManager.FhirServiceSearchCore(endpoint, typeof(Patient), requestUris, tokenSAML, authCert, timeout, DelegateLogFunction, DelegateLogFileFunction);
            // Builds one PatientFull per bundle entry, with only the fiscal code and the project
            // registry id filled. Identifiers are picked by an exact match on their System string.
            return response.Entry.Select(p => new PatientFull()
            {
                CodiceFiscale = ((Patient)p.Resource).Identifier.Find(id => id.System.Equals(FHIRConstants._Identifier_CodiceFiscale)).Value,
                IdAnagraficoDiProgetto = new KeyValuePair<string, string>(FHIRConstants._Identifier_IdAnagraficoDiProgetto, ((Patient)p.Resource).Identifier.Find(id => id.System.Equals(FHIRConstants._Identifier_IdAnagraficoDiProgetto)).Value)
            }).ToList();
        }

        /// <summary>
        ///  Operazione Get Exemtions
        /// </summary>
        /// <param name="forcedResponseForDebug">Parametro per debug: se valorizzato, viene usato come messaggio di risposta alla chiamata</param>
        [Obsolete("metodo mantenuto per retrocompatibilità, utilizzare la nuova firma di GetExemptionList", false)]
        public override List<ExemptionOnPatient> GetExemptionList(IPractitioner titolare, ICredentials cred, System.Security.Cryptography.X509Certificates.X509Certificate2 authCert, string forcedEndpoint, string forcedResponseForDebug = "")
        {
           // Passes 0 as timeout, so the newer overload applies its 30000 ms default, and leaves
           // tokenSAML null.
           return GetExemptionList(titolare, cred, authCert, 0, forcedEndpoint, forcedResponseForDebug);
        }

        /// <summary>
        /// Esenzioni per reddito: le fornisce il servizio nazionale MEF, come per PATIENTS_MEF
        /// </summary>
        public override List<ExemptionOnPatient> GetExemptionList(IPractitioner titolare, ICredentials cred, X509Certificate2 authCert, int timeout = 0, string forcedEndpoint = "", string forcedResponseForDebug = "", string tokenSAML = null)
        {
            // Creates a fresh PATIENTS_MEF on every call. Copying both log delegates sends its
            // logging to the same sinks as this handler.
            var mef = new PATIENTS_MEF { DelegateLogFunction = DelegateLogFunction, DelegateLogFileFunction = DelegateLogFileFunction };
            return mef.GetExemptionList(titolare, cred, authCert, timeout, forcedEndpoint, forcedResponseForDebug, tokenSAML);
        }

        /// <summary>
        /// Il paziente dal server FHIR regionale, per codice fiscale; null se non c'è
        /// </summary>
        public override PatientFull GetPatient(string patientId, IPractitioner referringPractitioner, ICredentials cred, X509Certificate2 authCert, int timeout = 0, string forcedEndpoint = "", string forcedResponseForDebug = "", string tokenSAML = null)
        {
            string endpoint = !string.IsNullOrWhiteSpace(forcedEndpoint) ? forcedEndpoint : _Patient_Endpoint;
            // Searches by identifier in the form "system|value", with patientId as the fiscal code
            // value.
            string[] criteria = { "identifier=" + FHIRConstants._Identifier_CodiceFiscale + "|" + patientId };
            Bundle response = !string.IsNullOrWhiteSpace(forcedResponseForDebug) ? (Bundle)FhirManager.FhirXmlDeserialize(forcedResponseForDebug) : FhirManager.FhirServiceSearchCore(endpoint, typeof(Patient), criteria, tokenSAML, authCert, timeout != 0 ? timeout : 30000, DelegateLogFunction, DelegateLogFileFunction);
            // Only the first entry is used if the server returns several; an empty bundle yields
            // null.
            var patient = (Patient)response.Entry.FirstOrDefault()?.Resource;
            if (patient == null)
                return null;
            // Only the first name is read. Its Given parts are joined with spaces, so "Maria" and
            // "Luisa" become "Maria Luisa".
            var name = patient.Name.FirstOrDefault();
            // Accepts FHIR partial dates: "1980-05" gives 1 May 1980 and "1980" gives 1 January
            // 1980. A BirthDate in none of these formats leaves birthDate at DateTime.MinValue,
            // and NascitaData then receives that value.
            DateTime.TryParseExact(patient.BirthDate, new[] { "yyyy-MM-dd", "yyyy-MM", "yyyy" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime birthDate);
            // A gender other than male or female, or a missing one, maps to a null Sesso. A
            // missing project identifier gives a pair whose value is null.
            return new PatientFull()
            {
                CodiceFiscale = patient.Identifier.Find(id => id.System.Equals(FHIRConstants._Identifier_CodiceFiscale)).Value,
                Cognome = name?.Family,
                Nome = name == null ? null : string.Join(" ", name.Given),
                Sesso = patient.Gender == AdministrativeGender.Male ? Sesso.Maschio : patient.Gender == AdministrativeGender.Female ? Sesso.Femmina : (Sesso?)null,
                NascitaData = patient.BirthDate == null ? (DateTime?)null : birthDate,
                IdAnagraficoDiProgetto = new KeyValuePair<string, string>(FHIRConstants._Identifier_IdAnagraficoDiProgetto, patient.Identifier.Find(id => id.System.Equals(FHIRConstants._Identifier_IdAnagraficoDiProgetto))?.Value)
            };
        }

        public override Dictionary<string, PatientFull> GetPatientIdList(IPractitioner titolare, ICredentials cred, System.Security.Cryptography.X509Certificates.X509Certificate2 authCert, int timeout = 0, string forcedEndpoint = "", string forcedResponseForDebug = "", string tokenSAML = null)
        {
            // Reuses the same search, so the dictionary holds exactly the patients GetPatientList
            // returns.
            List<PatientFull> patList = GetPatientList(titolare, cred, authCert, timeout, forcedEndpoint, forcedResponseForDebug, tokenSAML);
            // Stays null only on the failure path, which always rethrows, so callers never receive
            // null from here.
            Dictionary<string, PatientFull> result = null;

            try
            {
                // Keys compare case-insensitively, so "ABC" and "abc" collide. ToDictionary throws
                // on the second occurrence of any key.
                result = patList.ToDictionary(p => p.CodiceFiscale, p => p, StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception e)
            {
                // Regroups with the same comparer to find which fiscal codes occur more than once,
                // so the log can name them.
                IEnumerable<IGrouping<string, PatientFull>> grouped = patList
                    .GroupBy(p => p.CodiceFiscale, StringComparer.OrdinalIgnoreCase)
                    .Where(g => g.Count() > 1);

                // The error is logged only when duplicates exist. Other failures caught here are
                // rethrown without a log entry.
                if (grouped.Count() > 0)
                {
                    string msg = string.Join(" | ", grouped.Select(g => g.Key));
                    LogError("Verificare presenza di PAZIENTI DUPLICATI CF= " + msg + ", ma causa differenze in IdentificativoInterno e/o IdAnagraficoDiProgetto");
                }

                // A bare throw rethrows the original exception with its stack trace, so no partial
                // dictionary is ever returned.
                throw;
            }

            return result;
        }
    }
}
