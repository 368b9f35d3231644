using Eu.Teltaza.MilleCommons.Beans;
using Eu.Teltaza.MilleCommons.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace Eu.Teltaza.MillePatients
{
    /// <summary>
    /// Base of every project handler. PatientsFactory builds subclasses with
    /// Activator.CreateInstance, so each one needs a public parameterless constructor. The log
    /// helpers below do nothing while no delegate is assigned.
    /// </summary>
    public abstract class PatientsHandler
    {
        #region getPatient
        /// <summary>
        /// Ritorna la lista di tutti i pazienti in carico all'utente che invoca il metodo e istanziato attraverso un oggetto Credentials
        /// </summary>
        /// <param name="titolare">Oggetto Doctor restituito dall'HandlerFactory, contenente il codice fiscale per
        /// il quale si richiede al WS la lista dei pazienti in carico e con il quale è stata fatta l'autenticazione
        /// per la chiamata stessa</param>
        /// <param name="cred">Oggetto Credentials restituito dall'HandlerFactory, contenente le credenziali relative all'utente
        /// che sta interrogando il WS</param>         
        /// 
        /// <param name="authCert">Base64 del Certificato da inserire nell'SSLRequest sulla pagina aspx chiamante attraverso apposite funzioni sul dll di authentication</param>
        /// <param name="timeout">Timeout per la connessione. Default = 0 che equivale ad attendere forever</param> 
        /// <returns></returns>
        public abstract List<PatientFull> GetPatientList(IPractitioner referringPractitioner, ICredentials cred, X509Certificate2 authCert, int timeout = 0, string forcedEndpoint = "", string forcedResponseForDebug = "", string tokenSAML = null);

        /// <summary>
        /// TEMPORANEO: per non far esplodere metodi che utilizzerebbero l'interfaccia e non sono compatibili. 
        /// Typed WSDL potrebbe aver modificato la signature dei metodi, vedi adozioneextracontab accettazioneadozione
        /// </summary>
        /// <param name="titolare"></param>
        /// <param name="cred"></param>
        /// <param name="authCert"></param>
        /// <param name="forcedEndpoint"></param>
        /// <param name="forcedResponseForDebug"></param>
        /// <returns></returns>
        [Obsolete("metodo mantenuto per retrocompatibilità, utilizzare la nuova firma di GetPatientList", false)]
        public abstract List<PatientFull> GetPatientList(IPractitioner referringPractitioner, ICredentials cred, X509Certificate2 authCert, string forcedEndpoint, string forcedResponseForDebug = "");

        /// <summary>
        /// Stessa cosa della precedente, però riferita alle esenzioni e non alle prestazioni
        /// </summary>
        /// <param name="titolare"></param>
        /// <param name="cred"></param>
        /// <returns></returns> 
        /// <param name="authCert">Base64 del Certificato da inserire nell'SSLRequest sulla pagina aspx chiamante attraverso apposite funzioni sul dll di authentication</param>
        /// <param name="timeout">Timeout per la connessione. Default = 0 che equivale ad attendere forever</param> 
        public abstract List<ExemptionOnPatient> GetExemptionList(IPractitioner referringPractitioner, ICredentials cred, X509Certificate2 authCert, int timeout = 0, string forcedEndpoint = "", string forcedResponseForDebug = "", string tokenSAML = null);


        /// <summary>
        /// TEMPORANEO: per non far esplodere metodi che utilizzerebbero l'interfaccia e non sono compatibili. 
        /// Typed WSDL potrebbe aver modificato la signature dei metodi, vedi adozioneextracontab accettazioneadozione
        /// </summary>
        /// <param name="titolare"></param>
        /// <param name="cred"></param>
        /// <param name="authCert"></param>
        /// <param name="forcedEndpoint"></param>
        /// <param name="forcedResponseForDebug"></param>
        /// <returns></returns>
        [Obsolete("metodo mantenuto per retrocompatibilità, utilizzare la nuova firma di GetExemptionList", false)]
        public abstract List<ExemptionOnPatient> GetExemptionList(IPractitioner titolare, ICredentials cred, X509Certificate2 authCert, string forcedEndpoint, string forcedResponseForDebug = "");

        /// <summary>
        /// Ritorna la lista dei codici fiscali di tutti i pazienti in carico all'utente che invoca il metodo (A CUI E' SOLO GARANTITA L'INFORMAZIONE DEL CF!!!!)
        /// </summary>
        /// <returns>KEY: CF, VALUE: oggetto PatientFull contente solo CF, CodiceInterno e MPI. TUTTI GLI ALTRI DATI SONO NULL, indipendentemente dal fatto che siano disponibili o meno su DB</returns>       
        public abstract Dictionary<string, PatientFull> GetPatientIdList(
            IPractitioner referringPractitioner,
            ICredentials cred,
            X509Certificate2 authCert,
            int timeout = 0,
            string forcedEndpoint = "",
            string forcedResponseForDebug = "", string tokenSAML = null);

        /// <summary>
        /// Metodo per recuperare i dati anagrafici completi di un paziente attraverso il suo codice fiscale.
        /// </summary>
        /// <param name="fiscalCode">Codice fiscale del paziente.</param>
        /// <param name="referringPatient">Codice fiscale del referring.</param>
        /// <param name="cred">Oggetto Credentials restituito dall'HandlerFactory, contenente le credenziali relative all'utente
        /// che sta interrogando il SMPI</param>         
        /// 
        /// <param name="authCert">Base64 del Certificato da inserire nell'SSLRequest sulla pagina aspx chiamante attraverso apposite funzioni sul dll di authentication</param>
        /// <param name="timeout">Timeout per la connessione. Default = 0 che equivale ad attendere forever</param>
        public abstract PatientFull GetPatient(string patientId, IPractitioner referringPractitioner, ICredentials cred, X509Certificate2 authCert, int timeout = 0, string forcedEndpoint = "", string forcedResponseForDebug = "", string tokenSAML = null);

        #endregion getPatient


        #region custom
        /// <summary>
        /// Ritorna la lista delle variazioni sui pazienti in carico all'utente che invoca il metodo, basandosi sulla lista dei pazienti fornita in input
        /// </summary>
        /// <returns>Tuple. NB: Il campo "Cancellati" raccoglie i CF dei pazienti non più in carico presenti nella lista dei pazienti fornita in input. 
        /// Il campo "Nuovi" raccoglie la lista dei nuovi pazienti in carico non presenti nella lista attuale dei pazienti. I pazienti restituiti da entrambe le variabili
        /// saranno di tipo PatientFull, contenente solo i dati relativi al CF, ed è compito del chiamante completare tali entity con il recupero dei dati del paziente
        /// tramite WS</returns>
        /// 
        public virtual Tuple<List<PatientFull>, List<PatientId>> GetNewPatientList(List<PatientId> localCurrentPatientList, bool isRemoteIdListWithoutCf,
            IPractitioner referringPractitioner,
            ICredentials cred,
            X509Certificate2 authCert,
            int timeout = 0,
            string forcedEndpoint = "",
            string forcedResponseForDebug = "", string tokenSAML = null)
        {
            Tuple<List<PatientFull>, List<PatientId>> retValue = null;
            try
            {
                // prima leggo la nuova lista da ws, e ritorno la nuova lista pazienti come dati completi, gestendo questo dentro la classe che invoca
                var newPatientList = GetPatientIdList(referringPractitioner, cred, authCert, timeout, forcedEndpoint, forcedResponseForDebug, tokenSAML);
                // Keys are whatever the subclass's GetPatientIdList uses: codici fiscali for
                // PATIENTS_VENETO, or MPIs when isRemoteIdListWithoutCf is true.
                var idList = newPatientList?.Select(i => i.Key);

                // The local list must be keyed the same way as the remote one. With a null local
                // list this is null, and the Contains below and the Where at the end throw.
                // Callers must pass a list, even an empty one. Contains compares ordinally and
                // case-sensitively, unlike the remote dictionary.
                var currentList = localCurrentPatientList?.Select(i => isRemoteIdListWithoutCf ? i.MPI : i.FiscalCode);

                // Quelli che sono in diff tra idList e currentList ma enl listato nella nuova lista dei pazienti posso restituirli...
                // gli altri li devo restituire come da leggere da WS
                var newPatientsIdWithDbData =
                    newPatientList
                    .Where(p => !currentList.Contains(p.Key))
                    .ToDictionary(p => p.Key, p => p.Value);

                // i dati relativi ai nuovi pazienti che ritorno se sono disponibili in locale li prendo da lì altrimenti faccio get da ws
                var newPatients = newPatientsIdWithDbData.Select(p => p.Value ?? GetPatient(p.Key, referringPractitioner, cred, authCert, timeout, forcedEndpoint, forcedResponseForDebug, tokenSAML));
                // With MPI keys, a patient may already be local under a different MPI. Dropping
                // those whose codice fiscale is already local keeps them from being added twice. A
                // null from GetPatient for an unknown patient makes p.CodiceFiscale throw here.
                if (isRemoteIdListWithoutCf)
                {
                    var currentFiscalCodes = localCurrentPatientList?.Select(i => i.FiscalCode);
                    newPatients = newPatients.Where(p => !currentFiscalCodes.Contains(p.CodiceFiscale));
                }
                // Local patients whose key (MPI or codice fiscale, as above) is missing from the
                // remote list are returned for removal.
                var toBeRemovedIds = localCurrentPatientList
                    .Where(p => !(idList?.Contains(isRemoteIdListWithoutCf ? p.MPI : p.FiscalCode) ?? false));

                // The queries above are lazy. The GetPatient calls run here, inside the try, so
                // their exceptions are logged too.
                retValue = Tuple.Create(newPatients.ToList(), toBeRemovedIds.ToList());
            }
            catch (Exception ex)
            {
                // Logged, then rethrown with the original stack. retValue is never returned as
                // null after a failure.
                LogError(ex.Message, ex);
                throw;
            }
            return retValue;
        }

        private LogExFunction delegateLogFunction;
        private LogFileFunction delegateLogFileFunction;

        /// <summary>
        /// Assegna il delegate di log
        /// </summary>
        public LogExFunction DelegateLogFunction
        {
            get
            {
                return delegateLogFunction;
            }
            set
            {
                delegateLogFunction = value;
                // MilleUtils holds a single static delegate for the whole process. The last
                // handler to set it wins, as when PATIENTS_VENETO creates a PATIENTS_MEF.
                MilleUtils.DelegateLogFunction = value;
            }
        }

        /// <summary>
        /// Assegna il delegate di log su file
        /// </summary>
        public LogFileFunction DelegateLogFileFunction
        {
            get
            {
                return delegateLogFileFunction;
            }
            set
            {
                delegateLogFileFunction = value;
                MilleUtils.DelegateLogFileFunction = value;
            }
        }

        protected void LogDebug(string logString, Exception ex = null, string loggerName = "")
        {
            if (delegateLogFunction != null)
            {
                // StackFrame(1) names the calling method as logger when none is given. If the JIT
                // inlines the caller, another method's name may appear.
                string forLogger = !string.IsNullOrEmpty(loggerName) ? loggerName : new StackFrame(1).GetMethod().Name;
                delegateLogFunction(logString, LogLevel.Debug, forLogger, ex);
            }
        }

        protected void LogInfo(string logString, Exception ex = null, string loggerName = "")
        {
            if (delegateLogFunction != null)
            {
                string forLogger = !string.IsNullOrEmpty(loggerName) ? loggerName : new StackFrame(1).GetMethod().Name;
                delegateLogFunction(logString, LogLevel.Info, forLogger, ex);
            }
        }

        protected void LogWarn(string logString, Exception ex = null, string loggerName = "")
        {
            if (delegateLogFunction != null)
            {
                string forLogger = !string.IsNullOrEmpty(loggerName) ? loggerName : new StackFrame(1).GetMethod().Name;
                delegateLogFunction(logString, LogLevel.Warn, forLogger, ex);
            }
        }

        protected void LogError(string logString, Exception ex = null, string loggerName = "")
        {
            if (delegateLogFunction != null)
            {
                string forLogger = !string.IsNullOrEmpty(loggerName) ? loggerName : new StackFrame(1).GetMethod().Name;
                delegateLogFunction(logString, LogLevel.Error, forLogger, ex);
            }
        }

        protected void LogFatal(string logString, Exception ex = null, string loggerName = "")
        {
            if (delegateLogFunction != null)
            {
                string forLogger = !string.IsNullOrEmpty(loggerName) ? loggerName : new StackFrame(1).GetMethod().Name;
                delegateLogFunction(logString, LogLevel.Fatal, forLogger, ex);
            }
        }

        /// <summary>
        /// Log di tipo REQUEST della chiamata a Web Service applicativo, con difconamento service_timestamp_direction.ext
        /// </summary>
        /// <param name="logString">Stringa di log da salvare</param>
        /// <param name="service">Nome del WS: viene utilizzato per comporre il nome del file</param>
        /// <param name="fileExt">Estensione del file di log desiderata: se manca il "." viene messo di default</param>
        protected void LogRequest(string logString, string service, string fileExt = ".xml")
        {
            if (delegateLogFileFunction != null)
            {
                string fileName = LogCommon.GetRequestFilename(service, fileExt);
                // false: the request file is appended to, never overwritten. The name comes from
                // LogCommon.
                delegateLogFileFunction(logString, fileName, false);
            }
        }

        /// <summary>
        /// Log di tipo RESPONSE della chiamata a Web Service applicativo, con difconamento service_timestamp_direction.ext
        /// </summary>
        /// <param name="logString">Stringa di log da salvare</param>
        /// <param name="service">Nome del WS: viene utilizzato per comporre il nome del file</param>
        /// <param name="fileExt">Estensione del file di log desiderata: se manca il "." viene messo di default</param>
        protected void LogResponse(string logString, string service, string fileExt = ".xml")
        {
            if (delegateLogFileFunction != null)
            {
                string fileName = LogCommon.GetResponseFilename(service, fileExt);
                // Same append mode as LogRequest, with the response filename.
                delegateLogFileFunction(logString, fileName, false);
            }
        }

        /// <summary>
        /// Scrive il log in overwrite o append mode su file nel path relativo specificato
        /// </summary>
        /// <param name="logString">Stringa da scrivere</param>
        /// <param name="relFileName">Path relativo del file</param>
        /// <param name="bOverwriteMode">True se overwrite, false se append</param>
        protected void LogFile(string logString, string relFileName, bool bOverwriteMode)
        {
            if (delegateLogFileFunction != null)
            {
                delegateLogFileFunction(logString, relFileName, bOverwriteMode);
            }
        }

        /// <summary>
        /// Scrive il log di un XML in overwrite o append mode su file nel path relativo specificato
        /// </summary>
        /// <param name="logString">Stringa da scrivere</param>
        /// <param name="relFileName">Path relativo del file</param>
        /// <param name="bOverwriteMode">True se overwrite, false se append</param>
        protected void LogFile(XmlDocument logXmlDocument, string relFileName, bool bOverwriteMode)
        {
            if (delegateLogFileFunction != null)
            {
                // The document is read only when a delegate is set, so a null document goes
                // unnoticed otherwise.
                delegateLogFileFunction(logXmlDocument.OuterXml, relFileName, bOverwriteMode);
            }
        }

        #endregion private


        #region inner_classes
        /// <summary>
        /// Classe per contenere solo CF e MPI (il CF in particolare era necessario prima che si migrasse alla ws GetPatientIdList, ora dovrebbe essere sempre non vuoto, ma lo teniamo per robustezza)
        /// </summary>
        public class PatientId
        {
            /// <summary>
            /// Used as the key when isRemoteIdListWithoutCf is false, and MPI when it is true.
            /// </summary>
            public string FiscalCode { get; set; }
            public string MPI { get; set; }

            public string LocalPatientCode { get; set; }

            public string Name { get; set; }
            public string Surname { get; set; }
            public DateTime? BirthDate { get; set; }
        }
        #endregion inner_classes
    }
}
