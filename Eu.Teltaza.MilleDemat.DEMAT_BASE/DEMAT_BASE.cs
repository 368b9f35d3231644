/*
 * Sends a prescription to a regional dematerialization server, or cancels one, and reports every
 * outcome in a ResponseMetadata object returned by Main. Main first copies the actors and metadata
 * from the incoming PrescriptionDemat into protected fields through SetDataForDemat, runs an
 * optional login, then calls DoDematPrescription or DoDematCancellation; every later step reads
 * those fields and writes its result into responseMetadata. Each stage sits in its own try/catch:
 * a failed prescription step falls back to a red prescription through DoRedPrescription, and a
 * failed cancellation step stops through DematUtils.AbortCancellation. Subclasses supply the
 * region-specific XML building, sending and policy flags through the abstract and virtual members.
 * Init should run before Main, because it fills sessionParameters and switches on
 * asyncPdsQueueManagment. The static helpers build the external XML for an asynchronous red
 * prescription without an instance.
 */
using Eu.Teltaza.MilleCommons.Beans;
using Eu.Teltaza.MilleCommons.Beans.Beans;
using Eu.Teltaza.MilleCommons.Utility;
using Eu.Teltaza.MilleDemat.Properties;
using Eu.Teltaza.MilleDemat.Utility;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Xsl;

namespace Eu.Teltaza.MilleDemat
{
    /// <summary>
    /// Abstract plug-in base. A concrete subclass implements the abstract hooks for one project,
    /// and a caller drives it through Init, the log delegate setters, Main and Close. One instance
    /// keeps per-call state in fields, so two Main calls must not run at the same time on the same
    /// object.
    /// </summary>
    public abstract class DEMAT_BASE : IDemat, IDisposable
    {
        #region internals

        #region consts
        private const string CRLF = "\n";
        /// <summary>
        /// Help-desk sentence that follows a blank line in the warnings shown when a send or
        /// cancellation reached the server but the local follow-up, such as building the reminder
        /// or updating pds.db3, threw.
        /// </summary>
        private const string MSG_HELP_DESK = "Contattare il Servizio di Help Desk della Orizzonte Software S.r.l.";
        #endregion

        #region Log events
        /// <summary>
        /// Backing field for DelegateLogFunction. It also feeds the DelegateLogHelper that every
        /// LogXxx wrapper below uses.
        /// </summary>
        LogExFunction _delegateLog;
        /// <summary>
        /// Setting this also assigns the same delegate to the MilleUtils and DematUtils properties
        /// through their type names, so those shared utilities log through the delegate set last,
        /// whatever instance set it. The helper is then rebuilt so that the wrappers in this class
        /// use the new delegate too.
        /// </summary>
        public LogExFunction DelegateLogFunction 
        { 
            get
            {
                return _delegateLog;
            }
            set
            {
                _delegateLog = value;

                MilleUtils.DelegateLogFunction = value;
                DematUtils.DelegateLogFunction = value;
                SetDelegateLogHelper();
            } 
        }

        /// <summary>
        /// Backing field for the file-dump delegate. LogFile, LogRequest and LogResponse reach it
        /// through the helper.
        /// </summary>
        LogFileFunction _delegateLogFile;
        /// <summary>
        /// Works like DelegateLogFunction, but for file dumps: the value is pushed to both utility
        /// types, and the helper is rebuilt from both current delegates.
        /// </summary>
        public LogFileFunction DelegateLogFileFunction
        {
            get
            {
                return _delegateLogFile;
            }
            set
            {
                _delegateLogFile = value;

                MilleUtils.DelegateLogFileFunction = value;
                DematUtils.DelegateLogFileFunction = value;
                SetDelegateLogHelper();
            }
        }

        /// <summary>
        /// Callers can also assign a helper directly. A later assignment to either delegate
        /// property replaces it with a new one built from the two delegate properties.
        /// </summary>
        public DelegateLogHelper DelegateLogHelper { protected get; set; }

        /// <summary>
        /// Rebuilt after every delegate change, so the helper always pairs the current log and file
        /// delegates. Either delegate may still be null at that point, for example when only one
        /// setter has run.
        /// </summary>
        void SetDelegateLogHelper()
        {
            DelegateLogHelper = new DelegateLogHelper(DelegateLogFunction, DelegateLogFileFunction);
        }

        /// <summary>
        /// The log wrappers do nothing until a helper exists. Before a delegate setter has run or a
        /// helper has been assigned, every message, including errors, is dropped without an
        /// exception.
        /// </summary>
        protected void LogDebug(string logString, Exception ex = null, string loggerName = "")
        {
            if (DelegateLogHelper != null)
                DelegateLogHelper.LogDebug(logString, ex, loggerName);
        }
        protected void LogInfo(string logString, Exception ex = null, string loggerName = "")
        {
            if (DelegateLogHelper != null)
                DelegateLogHelper.LogInfo(logString, ex, loggerName);
        }
        protected void LogWarn(string logString, Exception ex = null, string loggerName = "")
        {
            if (DelegateLogHelper != null)
                DelegateLogHelper.LogWarn(logString, ex, loggerName);
        }
        protected void LogError(string logString, Exception ex = null, string loggerName = "")
        {
            if (DelegateLogHelper != null)
                DelegateLogHelper.LogError(logString, ex, loggerName);
        }
        protected void LogFatal(string logString, Exception ex = null, string loggerName = "")
        {
            if (DelegateLogHelper != null)
                DelegateLogHelper.LogFatal(logString, ex, loggerName);
        }

        /// <summary>
        /// Request and response dumps go to the file helper keyed by service name, with ".xml" as
        /// the default file extension.
        /// </summary>
        protected void LogRequest(string logString, string service, string fileExt = ".xml")
        {
            if (DelegateLogHelper != null)
                DelegateLogHelper.LogRequest(logString, service, fileExt);
        }

        protected void LogResponse(string logString, string service, string fileExt = ".xml")
        {
            if (DelegateLogHelper != null)
                DelegateLogHelper.LogResponse(logString, service, fileExt);
        }

        /// <summary>
        /// Writes a text dump to a file path relative to the log folder. The pipeline below always
        /// passes true for overwrite mode, so each new prescription replaces the dump from the
        /// previous one.
        /// </summary>
        protected void LogFile(string logString, string relFileName, bool bOverwriteMode)
        {
            if (DelegateLogHelper != null)
                DelegateLogHelper.LogFile(logString, relFileName, bOverwriteMode);
        }
        /// <summary>
        /// Overload for an XmlDocument dump. Like the others, it does nothing when no helper is
        /// set.
        /// </summary>
        protected void LogFile(XmlDocument logXmlDocument, string relFileName, bool bOverwriteMode)
        {
            if (DelegateLogHelper != null)
                DelegateLogHelper.LogFile(logXmlDocument, relFileName, bOverwriteMode);
        }
        #endregion Log events

        /// <summary>
        /// Project identifier set by Init. The code compares it with the literals "APSS", "VENETO",
        /// "TOSCANA" and "SARDEGNA" through Equals, so a null value makes the cancellation path
        /// throw.
        /// </summary>
        public string projectId { get; set; }

        /// <summary>
        /// Session dictionary shared with the caller. After Init it is never null, and Main hands
        /// it back inside each PrescriptionResponse. The cancellation path reads and removes the
        /// "TOSCANA_ClinicalDocumentId" key in it.
        /// </summary>
        protected Dictionary<string, object> sessionParameters;

        /// <summary>
        /// Actors for the current call. SetDataForDemat overwrites all of them at the start of each
        /// Main call, and it throws if the patient, the holder doctor, the signer or the
        /// prescription owner is missing.
        /// </summary>
        protected Patient paziente;
        protected Practitioner utenteCorrente;
        protected Practitioner titolareAssistito;
        protected Practitioner firmatarioRicetta;
        protected Practitioner intestatarioRicetta;
        protected Credentials credenzialiPerDemat;
        protected X509Certificate2 certificatoAutenticazionePerDemat;
        /// <summary>
        /// Second-factor value copied from the input actors. This class only stores it for use by
        /// subclasses.
        /// </summary>
        protected string Auth2F;

        /// <summary>
        /// Prescription data for the current call. The fasciaC checks read Impegnativa.Concesso_ssn
        /// from it, and DoMemoStream reads the prescription type from it.
        /// </summary>
        protected PrescriptionData prescriptionData;
        /// <summary>
        /// Impegnativa XML taken from the prescription data for the current patient. It is the
        /// starting point of DoDematPrescription. A retry from the dialog manager starts again from
        /// it.
        /// </summary>
        protected string xmlImpegnativaMw;
        /// <summary>
        /// Read-only view of the incoming metadata: cancellation flag, NREs, PINs, ConcessoSSN and
        /// StampaFacsimile. The pipeline only reads from it.
        /// </summary>
        protected ReadOnlyMetadata readOnlyMetadata;
        /// <summary>
        /// Output of the call. SetDataForDemat creates it anew on each Main call; every stage then
        /// writes status, messages, codes and regional parameters into it; and Main returns it.
        /// </summary>
        protected ResponseMetadata responseMetadata;

        /// <summary>
        /// Choice used on connection errors or timeouts when asyncPdsQueueManagment is on. Init
        /// sets it to suspend the prescription, and subclasses may change it after calling base
        /// Init.
        /// </summary>
        protected AsyncQueueManagementChoiceType projectChooseTypesOnConnectionError;

        /// <summary>
        /// The three XML stages of a send: pre is the impegnativa as read (hex-decoded if needed),
        /// post is after ModifyMwPrescription, and external is the region-specific request. Main
        /// clears all three before each run.
        /// </summary>
        protected string xmlMwPrescriptionPre;
        protected string xmlMwPrescriptionPost;
        protected string xmlExternalPrescription;

        /// <summary>
        /// Use the disposizioniRegionali property instead of this field, so that non-empty values
        /// also reach responseMetadata.DispReg.
        /// </summary>
        [Obsolete("E' necessario usare la proprietà ''disposizioniRegionali'', non la variabile ''_disposizioniRegionali''")]
        string _disposizioniRegionali;
        /// <summary>
        /// The setter stores the value and, only when it is non-empty, copies it to
        /// responseMetadata.DispReg. Assigning it before SetDataForDemat has created
        /// responseMetadata would throw. DoMemoStream writes the stored value into the reminder's
        /// DispReg node.
        /// </summary>
        protected string disposizioniRegionali
        {
            get
            {
                return _disposizioniRegionali;
            }
            set
            {
                _disposizioniRegionali = value;
                if (!string.IsNullOrEmpty(value))
                {
                    responseMetadata.DispReg = value;
                }
            }
        }

        private XslCompiledTransform xslCompiledTransform;
        private XsltSettings xsltSettings;
        private XmlUrlResolver xmlUrlResolver;

        /// <summary>
        /// User message shown after a DONE response, once the reminder was built without error.
        /// Subclasses can override the wording.
        /// </summary>
        protected virtual string SendDematPrescriptionOkMessage
        {
            get
            {
                return "Prescrizione dematerializzata inviata con successo";
            }
        }

        /// <summary>
        /// Name of the receiving service, placed in the connection-error text built by
        /// GetMessageBaseOnProcessPrescriptionResponse. The rejection text in that method has its
        /// own fixed wording and does not use this value.
        /// </summary>
        protected virtual string TipoServizioAccoglienza
        {
            get
            {
                return "Regionale/Centrale";
            }
        }

        #endregion

        #region other initialize/close plugins

        /// <summary>
        /// Called only when a cancellation succeeds for project "SARDEGNA". Its result is stored in
        /// RegionalParameters as "rowData", and the base version stores an empty string.
        /// </summary>
        protected virtual string GetXmlExternalForSecondaryCancellation(string xmlImpegnativaMw)
        {
            return string.Empty;
        }

        /// <summary>
        /// Preview hook. The base version returns an empty string, and subclasses that have a
        /// viewer endpoint override it.
        /// </summary>
        public virtual string DematVisualization(string previewParameters, X509Certificate2 certificatoAutenticazionePerDemat, string urlVisualizzaDemat)
        {
            return string.Empty;
        }

        /// <summary>
        /// Project policy flags. The IUP flag decides whether an IUP is fetched before sending and
        /// whether a timeout can be cancelled. The timeout flag triggers that automatic
        /// cancellation. The rejection flag picks Option_Rejection_Force over Option_Rejection.
        /// </summary>
        protected abstract bool IsIupRequiredForDemat();
        protected abstract bool IsIupRequiredForRed();
        protected abstract bool IsCancellationRequiredOnPrescriptionTimeout();
        protected abstract bool IsRejectedDematPrescriptionToBePrintButNotToBeSend();
        /// <summary>
        /// Receives the pre XML. Returning false sends the prescription to red with
        /// GenesisType.RedNotAllowed, unless the call is a facsimile print, which skips this check.
        /// </summary>
        protected abstract bool IsThisDematPrescriptionAllowed(string xmlMwPrescriptionPre);
        /// <summary>
        /// Turns the post XML into the regional request. An empty result sends the prescription to
        /// red with HandleToDoRedPrescription, and the out messages become part of the user and
        /// internal text.
        /// </summary>
        protected abstract string GetXmlExternalPrescription(string xmlMwPrescription, out string notifyMessage, out string internalMessage);
        protected abstract string GetXmlExternalCancellation(string xmlMwCancellation, out string notifyMessage, out string internalMessage);
        /// <summary>
        /// Sends the request and returns the status that picks the response handler. A
        /// DematException thrown here adds its NotifyMessage to the user text of the red fallback;
        /// any other exception gives the generic text.
        /// </summary>
        protected abstract ServerResponseStatusType SendDematPrescription(string xmlExternalPrescription, out string xmlInternalResponse, out string notifyMessage, out string internalMessage);
        /// <summary>
        /// Cancellation counterpart of the send. It also receives the genesis type, so an automatic
        /// cancellation after a timeout can be told apart from one requested by the user.
        /// </summary>
        protected abstract ServerResponseStatusType SendDematCancellation(string xmlExternalCancellation, GenesisType genesisType, out string xmlInternalResponse, out string notifyMessage, out string internalMessage);
        protected abstract ServerResponseStatusType ProcessPrescriptionResponse(string xmlServerResponse, out string xmlInternalResponse, out string notifyMessage, out string internalMessage);
        protected abstract ServerResponseStatusType ProcessCancellationResponse(string xmlServerResponse, out string xmlInternalResponse, out string notifyMessage, out string internalMessage);

        /// <summary>
        /// Reason attached when a prescription is forced. It is read on REJECTED_ERROR and in the
        /// success dialog path, and the base version returns an empty string.
        /// </summary>
        protected virtual string GetReasonToForcePrescription(string xmlMwPrescription)
        {
            return string.Empty;
        }

        /// <summary>
        /// Hook for getting the IUP. By default it uses the preassigned NRE from the metadata, and
        /// overrides can still call GetIupForDematPrescriptionCore.
        /// </summary>
        protected virtual string GetIupForDematPrescription(out string notifyMessage, out string internalMessage)
        {
            return GetIupForDematPrescriptionCore(out notifyMessage, out internalMessage);
        }

        /// <summary>
        /// Returns the input NreForDemat as the IUP. It also clears NotUsedNreForDemat, which
        /// SetDataForDemat had set to that same NRE, so the response no longer reports it as
        /// unused. Both out messages are always empty.
        /// </summary>
        protected string GetIupForDematPrescriptionCore(out string notifyMessage, out string internalMessage)
        {
            string result = string.Empty;

            notifyMessage = string.Empty;
            internalMessage = string.Empty;

            result = this.readOnlyMetadata.NreForDemat;
            responseMetadata.NotUsedNreForDemat = string.Empty;

            return result;
        }

        /// <summary>
        /// A null dictionary becomes an empty one, so later ContainsKey and Remove calls are safe.
        /// The current user read here from the "utenteCorrente" session key is replaced again in
        /// each Main call. Overrides should call base so that asynchronous queue handling is
        /// switched on.
        /// </summary>
        public virtual void Init(string projectId, Dictionary<string, object> sessionParameters)
        {
            #region set parameters
            this.projectId = projectId;
            this.sessionParameters = sessionParameters ?? new Dictionary<string, object>();

            utenteCorrente = (Practitioner)this.sessionParameters.GetParameter("utenteCorrente");
            #endregion

            // With this flag on, failed sends are suspended for the queue instead of being
            // resolved through the interactive dialog manager.
            asyncPdsQueueManagment = true;
            projectChooseTypesOnConnectionError = AsyncQueueManagementChoiceType.Option_Connection_Error_Suspend_Prescription;
        }
        /// <summary>
        /// Empty hook for releasing project resources.
        /// </summary>
        public virtual void Close()
        {
        }
        protected abstract bool IsLoginRequested();
        /// <summary>
        /// Default login always succeeds with empty messages. It only runs when IsLoginRequested
        /// returns true and the current user is not the service user.
        /// </summary>
        protected virtual bool Login(out string notifyMessage, out string internalMessage)
        {
            notifyMessage = string.Empty;
            internalMessage = string.Empty;
            return true;
        }
        /// <summary>
        /// Without prescription data, any ConcessoSSN other than "SI" (in any case) counts as
        /// non-SSN, so "si" gives false and "NO" gives true. With prescription data, only a
        /// trimmed, case-insensitive "false" in Concesso_ssn counts. A null ConcessoSSN throws in
        /// the first branch.
        /// </summary>
        protected bool find_nonSsn()
        {
            if (this.prescriptionData == null)
            {
                return !"SI".Equals(this.readOnlyMetadata.ConcessoSSN.ToUpper());
            }
            else
            {
                return "false".Equals(this.prescriptionData?.Impegnativa.Concesso_ssn.Trim().ToLower());
            }
        }

        #endregion

        #region dematerializzazione prescrizione

        private void Initialize(string xsltRelFileName)
        {
            xslCompiledTransform = new XslCompiledTransform();
            xsltSettings = new XsltSettings(true, true);
	        xmlUrlResolver = new XmlUrlResolver();

            try
            {
                xslCompiledTransform.Load(xsltRelFileName);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Copies every input actor and all metadata into the fields and builds a new
        /// responseMetadata before it validates anything. The checks then throw a plain Exception
        /// in this order: patient, holder doctor, signer, prescription owner, and, for sends only,
        /// the impegnativa XML.
        /// </summary>
        private void SetDataForDemat(PrescriptionDemat inputPrescriptionDemat)
        {
            #region Set variables
            paziente = inputPrescriptionDemat.Actors.Paziente;
            utenteCorrente = inputPrescriptionDemat.Actors.UtenteCorrente;
            titolareAssistito = inputPrescriptionDemat.Actors.TitolareAssistito;
            firmatarioRicetta = inputPrescriptionDemat.Actors.FirmatarioRicetta;
            intestatarioRicetta = inputPrescriptionDemat.Actors.IntestatarioRicetta;
            credenzialiPerDemat = inputPrescriptionDemat.Actors.CredenzialiPerDemat;
            certificatoAutenticazionePerDemat = inputPrescriptionDemat.Actors.CertificatoAutenticazionePerDemat;
            Auth2F = inputPrescriptionDemat.Actors.Auth2F;

            prescriptionData = inputPrescriptionDemat.PrescriptionData;
            // With no patient the XML stays null. The patient check below then throws, so the null
            // never reaches the pipeline.
            xmlImpegnativaMw = paziente == null ? null : inputPrescriptionDemat.PrescriptionData.GetPublImpegnativaXml(paziente);

            readOnlyMetadata = new ReadOnlyMetadata(inputPrescriptionDemat.PrescriptionMetadata);

            // The response starts from the input version, status and NRE, with every
            // requested-action flag set to false. A missing RegionalParameters dictionary becomes
            // an empty one, because many later steps read from it and add to it without a null
            // check.
            responseMetadata = new ResponseMetadata()
            {
                DataSetVersion = inputPrescriptionDemat.PrescriptionMetadata.DataSetVersion,
                Status = inputPrescriptionDemat.PrescriptionMetadata.Status,
                NotUsedNreForDemat = inputPrescriptionDemat.PrescriptionMetadata.NreForDemat,
                RequestedActionLockCredentials = false,
                RequestedActionEmptyCredentials = false,
                RequestedActionEmptyPin = false,
                RequestedActionAbortImpegnativa = false,
                RequestedActionRelogin = false,
                RegionalParameters = inputPrescriptionDemat.PrescriptionMetadata.RegionalParameters ?? new Dictionary<string, string>(),
            };
            #endregion

            if (this.paziente == null)
            {
                var msg = "Impossibile recuperare il paziente: la prescrizione non può essere inviata\\cancellata.";
                LogError(msg);
                throw new Exception(msg);
            }
            if (this.titolareAssistito == null)
            {
                var msg = "Impossibile recuperare il titolare del paziente: la prescrizione non può essere inviata\\cancellata.";
                LogError(msg);
                throw new Exception(msg);
            }
            if (this.firmatarioRicetta == null)
            {
                var msg = "Impossibile recuperare il firmatario della ricetta: la prescrizione non può essere inviata\\cancellata.";
                LogError(msg);
                throw new Exception(msg);
            }
            if (this.intestatarioRicetta == null)
            {
                var msg = "Impossibile recuperare l'intestatario della ricetta: la prescrizione non può essere inviata\\cancellata.";
                LogError(msg);
                throw new Exception(msg);
            }
            // A cancellation may go on without impegnativa XML, because it builds its own XML from
            // NRE or NRBE. A send cannot.
            if (!this.readOnlyMetadata.IsCancellation && string.IsNullOrEmpty(this.xmlImpegnativaMw))
            {
                var msg = "Impossibile recuperare l'impegnativa dal db: la prescrizione risulta già cancellata.";
                LogError(msg);
                throw new Exception(msg);
            }
        }

        public PrescriptionResponse Main(PrescriptionDemat prescriptionDemat)
        {
            #region Set variables for Demat
            // This call is outside any try block, so a missing actor or missing impegnativa
            // escapes Main as an exception and no PrescriptionResponse is returned.
            SetDataForDemat(prescriptionDemat);
            #endregion

            // Cleared on every call, so an instance that is used again does not carry over XML
            // from the previous prescription.
            xmlMwPrescriptionPre  = string.Empty;
            xmlMwPrescriptionPost = string.Empty;
            xmlExternalPrescription = string.Empty;

            #region DO RELOGIN
            try
            {
                if (this.IsLoginRequested())
                {
                    string notifyMessage = string.Empty;
                    string internalMessage = string.Empty;
                    // Login is skipped when utenteCorrente.Equals reports the service user type. A
                    // failed login aborts the dispatch and returns at once, before any send or
                    // cancellation.
                    if (!this.utenteCorrente.Equals(TipoUtente.MMG_utenteServizio))
                    {
                        if (!this.Login(out notifyMessage, out internalMessage))
                        {
                            DematUtils.AbortDispatch(responseMetadata, MethodBase.GetCurrentMethod().Name, notifyMessage, "problemi nella gestione login (" + internalMessage + ")");
                            return new PrescriptionResponse(responseMetadata, this.sessionParameters);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("problemi nella gestione login", ex);
                DematUtils.AbortDispatch(responseMetadata, MethodBase.GetCurrentMethod().Name, "problemi nella gestione login", "problemi nella gestione login: " + ex.Message);
                return new PrescriptionResponse(responseMetadata, this.sessionParameters);
            }
            #endregion

            #region DO DEMAT
            try
            {
                // The metadata cancellation flag picks the branch. Both branches report only
                // through responseMetadata.
                if (!readOnlyMetadata.IsCancellation)
                {
                    #region DO DEMAT PRESCRIPTION
                    this.DoDematPrescription();
                    #endregion
                }
                else
                {
                    #region DO DEMAT CANCELLATION
                    // fasciaC (non-SSN) comes from ConcessoSSN when it is set: only "NO" in any
                    // case gives true, so "No" gives true and "X" gives false. When it is empty,
                    // the flag comes from Concesso_ssn, where " False " gives true. This differs
                    // from find_nonSsn, which treats any value other than "SI" as non-SSN.
                    var fasciaC = false;
                    var concessoSSN = this.readOnlyMetadata.ConcessoSSN;
                    if (!string.IsNullOrEmpty(concessoSSN))
                    {
                        if (concessoSSN.ToUpper().Equals("NO"))
                        {
                            fasciaC = true;
                        }
                    }
                    else
                    {
                        fasciaC = this.prescriptionData.Impegnativa.Concesso_ssn.Trim().ToLower().Equals("false");
                    }
                    // A cancellation requested through Main is tagged AsyncMwPrescription, which
                    // GetXmlMwCancellation writes as genesis_type "mw".
                    this.DoDematCancellation(
                        GenesisType.AsyncMwPrescription,
                        this.readOnlyMetadata.NreForCancellation,
                        this.readOnlyMetadata.NrbeForCancellation,
                        this.readOnlyMetadata.PinNrbeForCancellation,
                        fasciaC);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                LogError("problemi nella gestione prescrizione", ex);
                DematUtils.AbortDispatch(responseMetadata, MethodBase.GetCurrentMethod().Name, "problemi nella gestione prescrizione", "problemi nella gestione prescrizione: " + ex.Message);
            }

            #endregion


            #region Return 
            // Every path through Main that gets past SetDataForDemat returns the same
            // responseMetadata and session dictionary, whatever the outcome.
            return new PrescriptionResponse(responseMetadata, this.sessionParameters);
            #endregion Return
        }
        /// <summary>
        /// Static builder of the external XML for an asynchronous red prescription. The NRE is
        /// written as the demat IUP through ModifyMwPrescription, and only the "APSS" and "VENETO"
        /// projects are handled. Any exception, or any other project, is logged if a log delegate
        /// is given, and an empty string is returned, so callers must check for empty.
        /// </summary>
        public static string GetDematXmlForAsyncRedPrescription(string projectId, string xmlMwPrescriptionPre, string NRE, Dictionary<string, string> regionalParameters, Practitioner utenteCorrente, Practitioner titolareAssistito, Practitioner firmatarioRicetta, Practitioner intestatarioRicetta, string SOLE_OPZIONE_macchina_identificatore, LogExFunction log, LogFileFunction logFile)
        {
            var result = string.Empty;

            var xmlMwPrescriptionPost = string.Empty;
            try
            {
                xmlMwPrescriptionPost = ModifyMwPrescription(projectId, xmlMwPrescriptionPre, NRE, regionalParameters, titolareAssistito, firmatarioRicetta, intestatarioRicetta, log, logFile);
            }
            catch (Exception ex)
            {
                if (log != null)
                {
                    log("problemi nel recupero dati ricetta rossa", LogLevel.ERROR, string.Empty, ex);
                }
                return string.Empty;
            }
            try
            {
                if (projectId.Equals("APSS"))
                {
                    // For APSS, the transform gets the project-specific XSL type and the regional
                    // parameters, because it may add prelievo_domiciliare.
                    var tipoXsl = MilleUtils.GetXsl("MW_PUBL_IMPEGNATIVA_to_DEMAT_APSS");

                    result = APSS_GetXmlExternalPrescription(xmlMwPrescriptionPost, tipoXsl, regionalParameters, log);
                }
                else if (projectId.Equals("VENETO"))
                {
                    // For VENETO, a certificate is loaded from the embedded resource bytes, and
                    // its public key encrypts the patient code in the transformed request.
                    var cert = new X509Certificate2(Eu.Teltaza.MilleCommons.Resources.Properties.Resources.fse);
                    var tipoXsl = MilleUtils.GetXsl("MW_PUBL_IMPEGNATIVA_to_DEMAT_DOGE");

                    result = VENETO_GetXmlExternalPrescription(xmlMwPrescriptionPost, tipoXsl, cert, log, logFile);
                }
                else
                {
                    if (log != null)
                    {
                        log("problemi nel recupero dati ricetta rossa: progetto " + projectId + " non gestito", LogLevel.ERROR, string.Empty, null);
                    }
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                if (log != null)
                {
                    log("problemi nel recupero dati ricetta rossa", LogLevel.ERROR, string.Empty, ex);
                }
                return string.Empty;
            }
            return result;
        }

        #region Async Red Prescription
        /// <summary>
        /// Turns the current send into a red prescription unless StampaFacsimile is exactly "true"
        /// (case-sensitive). It replaces the DS2_ prefix with DS1_ in the data-set version, stores
        /// the genesis type as SuspensionType, and appends the internal message to Info with no
        /// separator. A later step reads the non-empty Info and skips setting Note.
        /// </summary>
        protected virtual void DoRedPrescription(GenesisType redPrescriptionGenesisType, string notifyMessage, string internalMessage)
        {
            if (!"true".Equals(this.readOnlyMetadata.StampaFacsimile))
            {
                responseMetadata.DataSetVersion = responseMetadata.DataSetVersion.Replace(DataSetVersionType.DS2_, DataSetVersionType.DS1_);
                responseMetadata.SuspensionType = redPrescriptionGenesisType.ToString();
                LogInfo(internalMessage);
                responseMetadata.Info += internalMessage;
            }
        }
        #endregion

        #region Wrapper call
        /// <summary>
        /// Runs the send in stages: load and decode the XML, check that the type is allowed, get
        /// the IUP, modify the XML, build the external request, send it and dispatch on the status.
        /// Any failure before or during the send ends in DoRedPrescription and a return; an
        /// exception from a stage uses GenesisType.SyncRedDevice. A facsimile print still builds
        /// both XMLs, but it skips the check, the IUP and the send.
        /// </summary>
        protected void DoDematPrescription()
        {
            // trasformazione xmlMwprescription_pre > xmlMwprescription_post
            var iupForDematPrescription = string.Empty;
            var xmlMwServerResponse = string.Empty;
            var notifyMessage = string.Empty;
            var internalMessage = string.Empty;

            try
            {
                xmlMwPrescriptionPre = xmlImpegnativaMw;

                // When the stored impegnativa consists only of hex characters, it is first decoded
                // back to a string with esa2string; otherwise it is used as is.
                if (MilleUtils.OnlyHexInString(xmlMwPrescriptionPre))
                {
                    xmlMwPrescriptionPre = xmlMwPrescriptionPre.esa2string();
                }
                LogFile(xmlMwPrescriptionPre, "pds_mw_prescription_pre.xml", true);
            }
            catch (Exception ex)
            {
                LogError("problemi nella gestione ricetta dematerializzata 1", ex);
                DoRedPrescription(GenesisType.SyncRedDevice, "problemi nella gestione della ricetta dematerializzata." + Environment.NewLine + "Verrà comunque stampata come rossa.", ex.Message);
                return;
            }

            try
            {
                if (!"true".Equals(this.readOnlyMetadata.StampaFacsimile))
                {
                    #region Verifica tipologia di prescrizione

                    // The check sees the pre XML, before any IUP or regional change has been
                    // applied.
                    if (!IsThisDematPrescriptionAllowed(xmlMwPrescriptionPre))
                    {
                        DoRedPrescription(GenesisType.RedNotAllowed, "il tipo di prescrizione corrente non è attualmente inviabile come dematerializzata." + Environment.NewLine + "Verrà comunque stampata come rossa.", "tipo di prescrizione non attualmente inviabile come dematerializzata");
                        return;
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                LogError("problemi nella gestione ricetta dematerializzata 2", ex);
                DoRedPrescription(GenesisType.SyncRedDevice, "problemi nella gestione della ricetta dematerializzata." + Environment.NewLine + "Verrà comunque stampata come rossa.", "fallita verify if type allowed: " + ex.Message);
                return;
            }

            #region IUP PREASSIGNMENT FOR DEMAT IF NEEDED
            try
            {
                if (!"true".Equals(this.readOnlyMetadata.StampaFacsimile))
                {
                    if (IsIupRequiredForDemat())
                    {
                        // The IUP is stored in AssignedIup even when it is empty.
                        // SendDematPrescription_Failure later uses that stored value as the number
                        // to cancel after a timeout.
                        iupForDematPrescription = this.GetIupForDematPrescription(out notifyMessage, out internalMessage);
                        responseMetadata.AssignedIup = iupForDematPrescription;
                        if (string.IsNullOrEmpty(iupForDematPrescription))
                        {
                            // An empty internal message gets a default text. A non-empty notify
                            // message is appended after ": ", so notify "X" gives
                            // "...dematerializzata: X." in the user text.
                            internalMessage = !string.IsNullOrEmpty(internalMessage) ? internalMessage : "iup per demat non recuperato";
                            var newInternalMessage = !string.IsNullOrEmpty(notifyMessage) ? ": " + notifyMessage : string.Empty;
                            LogWarn(internalMessage);
                            DoRedPrescription(GenesisType.RedSuspensionFoundIup, "la prescrizione corrente non è inviabile come dematerializzata" + newInternalMessage + "." + Environment.NewLine + "Verrà comunque stampata come rossa.", internalMessage);
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("problemi nella gestione ricetta dematerializzata 3", ex);
                DoRedPrescription(GenesisType.SyncRedDevice, "problemi nella gestione della ricetta dematerializzata." + Environment.NewLine + "Verrà comunque stampata come rossa.", "fallita get iup for demat: " + ex.Message);
                return;
            }
            #endregion
            #region MODIFY XML PRESCRIPTION
            try
            {
                // When no IUP was required, the empty string is still passed, so the demat_iup
                // node is set to empty.
                xmlMwPrescriptionPost = ModifyMwPrescription(projectId, xmlMwPrescriptionPre, iupForDematPrescription);
                LogFile(xmlMwPrescriptionPost, "pds_mw_prescription_post.xml", true);
            }
            catch (Exception ex)
            {
                LogError("problemi nella gestione ricetta dematerializzata 4", ex);
                DoRedPrescription(GenesisType.SyncRedDevice, "problemi nella gestione della ricetta dematerializzata." + Environment.NewLine + "Verrà comunque stampata come rossa.", "fallita modify prescription da mw: " + ex.Message);
                return;
            }
            #endregion

            #region BUILD DEMAT PRESCRIPTION REQUEST
            try
            {
                // trasformazione xmlPrescription_post (xml ssn standard) > xmlExternalPrecription (versione specifica per ogni regione)

                xmlExternalPrescription = GetXmlExternalPrescription(xmlMwPrescriptionPost, out notifyMessage, out internalMessage);
                LogFile(xmlExternalPrescription, "pds_external_prescription.xml", true);
                if (string.IsNullOrEmpty(xmlExternalPrescription))
                {
                    internalMessage = !string.IsNullOrEmpty(internalMessage) ? internalMessage : "Fallita trasformazione da xml_mw a xml_dematerializzata";
                    LogWarn(internalMessage);
                    var newInternalMessage = !string.IsNullOrEmpty(notifyMessage) ? ": " + notifyMessage : string.Empty;
                    DoRedPrescription(GenesisType.HandleToDoRedPrescription, "la prescrizione corrente non è attualmente inviabile come dematerializzata" + newInternalMessage + "." + Environment.NewLine + "Verrà comunque stampata come rossa.", internalMessage);
                    return;
                }
            }
            catch (Exception ex)
            {
                LogError("problemi nella gestione ricetta dematerializzata 5", ex);
                DoRedPrescription(GenesisType.SyncRedDevice, "problemi nella gestione della ricetta dematerializzata." + Environment.NewLine + "Verrà comunque stampata come rossa.", "fallita get request: " + ex.Message);
                return;
            }
            #endregion

            #region SEND PRESCRIPTION REQUEST

            // invio xmlExternalPrescription a server demat e ottengo xmlDematStream
            try
            {
                if (!"true".Equals(this.readOnlyMetadata.StampaFacsimile))
                {
                    bool forcedDemat;
                    // ForcedDemat goes through bool.TryParse, so "true" or "True" selects the
                    // forced send. A missing or unparseable value leaves forcedDemat false and
                    // uses the normal send.
                    bool.TryParse(responseMetadata.RegionalParameters.GetParameter("ForcedDemat"), out forcedDemat);
                    if (forcedDemat)
                    {
                        responseMetadata.ServerResponseStatusType = SendForcedDematPrescription(
                            xmlExternalPrescription,
                            out xmlMwServerResponse,
                            out notifyMessage,
                            out internalMessage);
                    }
                    else
                    {
                        responseMetadata.ServerResponseStatusType = SendDematPrescription(
                            xmlExternalPrescription,
                            out xmlMwServerResponse,
                            out notifyMessage,
                            out internalMessage);
                    }

                    // For Millelight the server's notify message becomes the Note, but only when
                    // no red fallback text is in Info and the prescription is not suspended.
                    if (IsDematMillelight() && string.IsNullOrEmpty(responseMetadata.Info) && responseMetadata.Status != PrescriptionStatus.Suspended)
                    {
                        responseMetadata.Note = notifyMessage;
                    }
                }
                else
                {
                    // A facsimile print is treated as DONE without contacting the server. The
                    // success handler below then runs with the empty server response.
                    responseMetadata.ServerResponseStatusType = ServerResponseStatusType.DONE;
                }
            }
            catch (DematException ex)
            {
                LogError("problemi nella gestione ricetta dematerializzata 6", ex);
                DoRedPrescription(GenesisType.SyncRedDevice, "Problemi nella gestione della ricetta dematerializzata." + Environment.NewLine + ex.NotifyMessage + Environment.NewLine + "Verrà comunque stampata come rossa.", "fallita send request: " + ex.Message);
                return;
            }
            catch (Exception ex)
            {
                LogError("problemi nella gestione ricetta dematerializzata 7", ex);
                DoRedPrescription(GenesisType.SyncRedDevice, "problemi nella gestione della ricetta dematerializzata." + Environment.NewLine + "Verrà comunque stampata come rossa.", "fallita send request: " + ex.Message);
                return;
            }
            #endregion

            #region PROCESS PRESCRIPTION RESPONSE
            try
            {
                // REJECTED, REJECTED_ERROR, QI40_SERVER_OUT and TIMEOUT_ERROR share the failure
                // handler. A status not listed here leaves the response as the send set it. An
                // exception in a handler aborts the dispatch instead of falling back to red.
                if (responseMetadata.ServerResponseStatusType.Equals(ServerResponseStatusType.DONE))
                {
                    SendDematPrescription_Ok(xmlMwPrescriptionPost, notifyMessage, internalMessage, xmlMwServerResponse);
                }
                else if (responseMetadata.ServerResponseStatusType.Equals(ServerResponseStatusType.DONE_WARNING))
                {
                    SendDematPrescription_WarningError(xmlMwPrescriptionPost, notifyMessage, internalMessage, xmlMwServerResponse);
                }
                else if (responseMetadata.ServerResponseStatusType.Equals(ServerResponseStatusType.REJECTED) ||
                         responseMetadata.ServerResponseStatusType.Equals(ServerResponseStatusType.REJECTED_ERROR) ||
                         responseMetadata.ServerResponseStatusType.Equals(ServerResponseStatusType.QI40_SERVER_OUT) ||
                         responseMetadata.ServerResponseStatusType.Equals(ServerResponseStatusType.TIMEOUT_ERROR))
                {
                    SendDematPrescription_Failure(responseMetadata.ServerResponseStatusType, xmlMwPrescriptionPost, notifyMessage, internalMessage);
                }
                else if (responseMetadata.ServerResponseStatusType.Equals(ServerResponseStatusType.DONE_DO_RED))
                {
                    SendDematPrescription_Ok_Do_Red(xmlMwPrescriptionPost, notifyMessage, internalMessage);
                }
            }
            catch (Exception ex)
            {
                LogError("problemi nella gestione ricetta dematerializzata 8", ex);
                DematUtils.AbortDispatch(responseMetadata, MethodBase.GetCurrentMethod().Name, "problemi nella gestione ricetta dematerializzata", "eccezione nella processa response: " + ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// The forced send defaults to the normal send. A subclass overrides it when ForcedDemat
        /// needs a different server call.
        /// </summary>
        protected virtual ServerResponseStatusType SendForcedDematPrescription(string xmlExternalPrescription, out string xmlInternalResponse, out string notifyMessage, out string internalMessage)
        {
            return SendDematPrescription(xmlExternalPrescription, out xmlInternalResponse, out notifyMessage, out internalMessage);
        }

        /// <summary>
        /// True after Init. When true, failures and dialog outcomes are recorded as suspensions in
        /// responseMetadata. When false, MilleUtils.DialogManagerOnProcessPrescriptionResponse
        /// picks the next action.
        /// </summary>
        protected bool asyncPdsQueueManagment;

        /// <summary>
        /// Cancels a sent prescription in stages: check the identifiers, build the cancellation
        /// XML, turn it into the regional request, send it and dispatch on the status. Every
        /// failure ends in DematUtils.AbortCancellation with a user message and an internal
        /// message, and there is no red fallback.
        /// </summary>
        protected void DoDematCancellation(GenesisType genesisType, string nreForCancellation, string nrbeForCancellation, string pinNrbeForCancellation, bool fasciaC)
        {
            var xmlMwCancellation = string.Empty;
            var xmlExternalCancellation = string.Empty;
            var notifyMessage = string.Empty;
            var internalMessage = string.Empty;
            var xmlInternalResponse = string.Empty;

            try
            {
                // For "TOSCANA", a timeout cancellation that finds a TOSCANA_ClinicalDocumentId in
                // the session skips the identifier checks below. For any other genesis type that
                // key is removed from the session first.
                var cancellationOnTimeoutError = genesisType == GenesisType.AsyncTimeoutError && this.projectId.Equals("TOSCANA") && sessionParameters.ContainsKey("TOSCANA_ClinicalDocumentId");
                if (genesisType != GenesisType.AsyncTimeoutError && this.projectId.Equals("TOSCANA") && sessionParameters.ContainsKey("TOSCANA_ClinicalDocumentId"))
                {
                    sessionParameters.Remove("TOSCANA_ClinicalDocumentId");
                }
                // An SSN cancellation needs an NRE. A non-SSN cancellation is refused only when
                // both NRBE and PIN are empty, so NRBE "" with PIN "1234" passes this check.
                if (!fasciaC && string.IsNullOrEmpty(nreForCancellation) && !cancellationOnTimeoutError)
                {
                    internalMessage = "Fallito recupero dati per cancellazione dematerializzata (NRE non trovato)";
                    LogWarn(internalMessage);
                    DematUtils.AbortCancellation(responseMetadata, MethodBase.GetCurrentMethod().Name, "fallita cancellazione impegnativa dematerializzata", internalMessage);
                    return;
                }
                if (fasciaC && string.IsNullOrEmpty(nrbeForCancellation) && string.IsNullOrEmpty(pinNrbeForCancellation) && !cancellationOnTimeoutError)
                {
                    internalMessage = "Fallito recupero dati per cancellazione ricetta non SSN dematerializzata (NRBE e PINNRBE non trovati)";
                    LogWarn(internalMessage);
                    DematUtils.AbortCancellation(responseMetadata, MethodBase.GetCurrentMethod().Name, "fallita cancellazione ricetta non SSN dematerializzata", internalMessage);
                    return;
                }
            }
            catch (Exception ex)
            {
                internalMessage = "Fallito recupero dati per cancellazione dematerializzata (" + ex.Message + ")";
                LogError(internalMessage, ex);
                DematUtils.AbortCancellation(responseMetadata, MethodBase.GetCurrentMethod().Name, "fallita cancellazione impegnativa dematerializzata", internalMessage);
                return;
            }

            #region get Xml Mw Prescription
            try
            {
                xmlMwCancellation = GetXmlMwCancellation(genesisType, nreForCancellation, nrbeForCancellation, pinNrbeForCancellation, fasciaC, out notifyMessage, out internalMessage);
                LogFile(xmlMwCancellation, "pds_mw_cancellation_pre.xml", true);
                // Only an exactly empty string counts as failure here. The builder returns the
                // InnerXml of a document it has just filled.
                if (xmlMwCancellation == string.Empty)
                {
                    internalMessage = !string.IsNullOrEmpty(internalMessage) ? internalMessage : "Fallito recupero dati per cancellazione dematerializzata (xml mw)";
                    LogWarn(internalMessage);
                    DematUtils.AbortCancellation(responseMetadata, MethodBase.GetCurrentMethod().Name, "fallita cancellazione impegnativa dematerializzata", internalMessage);
                    return;
                }
            }
            catch (Exception ex)
            {
                internalMessage = "Fallito recupero dati per cancellazione dematerializzata (" + ex.Message + ")";
                LogError(internalMessage, ex);
                DematUtils.AbortCancellation(responseMetadata, MethodBase.GetCurrentMethod().Name, "fallita cancellazione impegnativa dematerializzata", internalMessage);
                return;
            }
            #endregion

            #region get external cancellation
            try
            {
                xmlExternalCancellation = GetXmlExternalCancellation(xmlMwCancellation, out notifyMessage, out internalMessage);
                LogFile(xmlExternalCancellation, "pds_external_cancellation.xml", true);
                if (string.IsNullOrEmpty(xmlExternalCancellation))
                {
                    internalMessage = !string.IsNullOrEmpty(internalMessage) ? internalMessage : "Fallito recupero dati per cancellazione dematerializzata";
                    LogWarn(internalMessage);
                    DematUtils.AbortCancellation(responseMetadata, MethodBase.GetCurrentMethod().Name, "fallita cancellazione impegnativa dematerializzata", internalMessage);
                    return;
                }
            }
            catch (Exception ex)
            {
                internalMessage = "Fallito recupero dati per cancellazione dematerializzata (" + ex.Message + ")";
                LogError(internalMessage, ex);
                DematUtils.AbortCancellation(responseMetadata, MethodBase.GetCurrentMethod().Name, "fallita cancellazione impegnativa dematerializzata", internalMessage);
                return;
            }
            #endregion

            #region do cancellation
            try
            {
                // The status replaces the one stored in responseMetadata. On a cancellation after
                // a timeout this overwrites the failed send's status.
                responseMetadata.ServerResponseStatusType = SendDematCancellation(xmlExternalCancellation, genesisType, out xmlInternalResponse, out notifyMessage, out internalMessage);
            }
            catch (DematException ex)
            {
                internalMessage = "Fallito invio cancellazione dematerializzata (" + ex.Message + ")";
                LogError(internalMessage, ex);
                DematUtils.AbortCancellation(responseMetadata, MethodBase.GetCurrentMethod().Name, "Fallita cancellazione impegnativa dematerializzata" + Environment.NewLine + ex.NotifyMessage, internalMessage);
                return;
            }
            catch (Exception ex)
            {
                internalMessage = "Fallito invio cancellazione dematerializzata (" + ex.Message + ")";
                LogError(internalMessage, ex);
                DematUtils.AbortCancellation(responseMetadata, MethodBase.GetCurrentMethod().Name, "fallita cancellazione impegnativa dematerializzata", internalMessage);
                return;
            }
            #endregion

            #region process demat response
            try
            {
                // Timeout, server-out and rejection each abort with their own wording. Any status
                // not listed, including DONE_DO_RED, leaves the response as the send set it.
                if (responseMetadata.ServerResponseStatusType == ServerResponseStatusType.DONE)
                {
                    SendDematCancellation_Ok(genesisType, xmlMwCancellation, notifyMessage, internalMessage, xmlInternalResponse);
                }
                else if (responseMetadata.ServerResponseStatusType == ServerResponseStatusType.DONE_WARNING)
                {
                    SendDematCancellation_WarningError(xmlMwCancellation, notifyMessage, internalMessage, xmlInternalResponse);
                }
                else if (responseMetadata.ServerResponseStatusType == ServerResponseStatusType.REJECTED ||
                         responseMetadata.ServerResponseStatusType == ServerResponseStatusType.REJECTED_ERROR)
                {
                    SendDematCancellation_RejectedError(xmlMwCancellation, notifyMessage, internalMessage);
                }
                else if (responseMetadata.ServerResponseStatusType == ServerResponseStatusType.QI40_SERVER_OUT)
                {
                    SendDematCancellation_ServerError(xmlMwCancellation, notifyMessage, internalMessage);
                }
                else if (responseMetadata.ServerResponseStatusType == ServerResponseStatusType.TIMEOUT_ERROR)
                {
                    SendDematCancellation_TimeoutError(xmlMwCancellation, notifyMessage, internalMessage);
                }
            }
            catch (Exception ex)
            {
                internalMessage = "Fallita gestione esito cancellazione dematerializzata (" + ex.Message + ")";
                LogError(internalMessage, ex);
                DematUtils.AbortCancellation(responseMetadata, MethodBase.GetCurrentMethod().Name, "fallita cancellazione impegnativa dematerializzata", internalMessage);
            }
            #endregion
        }

        /// <summary>
        /// Reads the server reply as a parameter dictionary with DecodeFromParamsXml. When the
        /// reply has no PrintStream, it builds the reminder locally with DoMemoStream. The result
        /// goes into responseMetadata together with the returned codes. Any exception is reported
        /// as "sent, but reminder not viewable" and returns false, so callers skip their own
        /// success notice.
        /// </summary>
        private bool SendDematPrescription_Ok_core(string xmlMwPrescription, string xmlInternalResponse)
        {
            var newRegionalParameters = new Dictionary<string, string>();
            try
            {
                newRegionalParameters = xmlInternalResponse.DecodeFromParamsXml();

                string iup = newRegionalParameters.GetParameter("Iup");
                string authenticationCode = newRegionalParameters.GetParameter("AuthenticationCode");
                string nre = newRegionalParameters.GetParameter("Nre");
                string nrbe = newRegionalParameters.GetParameter("Nrbe");
                string pinNrbe = newRegionalParameters.GetParameter("PinNrbe");
                string doctorName = newRegionalParameters.GetParameter("DoctorName");
                string doctorSurname = newRegionalParameters.GetParameter("DoctorSurname");
                string progrPrescrList = newRegionalParameters.GetParameter("ProgrPrescrList");
                string codProdPrestList = newRegionalParameters.GetParameter("CodProdPrestList");
                string tipoAmbulatorioList = newRegionalParameters.GetParameter("TipoAmbulatorioList");
                string regionalInformation = newRegionalParameters.GetParameter("RegionalInformation");
                string comunicationForMemo = newRegionalParameters.GetParameter("ComunicationForMemo");

                string printStream = newRegionalParameters.GetParameter("PrintStream");
                if (string.IsNullOrEmpty(printStream))
                {
                    printStream = DoMemoStream(xmlMwPrescription, authenticationCode, nre, iup, doctorSurname, doctorName, progrPrescrList, codProdPrestList, tipoAmbulatorioList, regionalInformation, comunicationForMemo);
                }

                // The stream is wrapped in the printStream XML envelope stored as XmlPrintStream.
                // A fop stream is rendered to PDF first, if that works.
                var xmlDocumentPrintStream = GetXmlPrintStream(printStream);

                // Only data-set versions DS21 and DS22 move to Sent, and a Suspended status is
                // kept.
                if (responseMetadata.DataSetVersion == DataSetVersionType.DS21 || responseMetadata.DataSetVersion == DataSetVersionType.DS22)
                {
                    if (responseMetadata.Status != PrescriptionStatus.Suspended)
                    {
                        responseMetadata.Status = PrescriptionStatus.Sent;
                    }

                }
                responseMetadata.ReturnedAuthenticationCode = authenticationCode;
                responseMetadata.ReturnedNre = nre;
                responseMetadata.ReturnedNrbe = nrbe;
                responseMetadata.ReturnedPinNrbe = pinNrbe;
                responseMetadata.XmlPrintStream = xmlDocumentPrintStream;
                // TimeLast uses local time.
                responseMetadata.TimeLast = DateTime.Now;

                // The returned identifiers are also added to RegionalParameters, so the caller and
                // any cancellation that follows can find them there.
                responseMetadata.RegionalParameters.AddParameter("Nre", nre);
                responseMetadata.RegionalParameters.AddParameter("Nrbe", nrbe);
                responseMetadata.RegionalParameters.AddParameter("PinNrbe", pinNrbe);

                return true;
            }
            catch (Exception ex)
            {
                LogError(ex.Message, ex);
                DematUtils.WarningDispatch(responseMetadata, MethodBase.GetCurrentMethod().Name, "PRESCRIZIONE INVIATA CON SUCCESSO." + Environment.NewLine + "IMPOSSIBILE VISUALIZZARE IL PROMEMORIA/CODICE DI AUTENTICAZIONE." + Environment.NewLine + Environment.NewLine + MSG_HELP_DESK, "fallita process response: prescrizione inviata ma promemoria non visualizzabile: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// The information notice appears only when the core returned true. The outer catch covers
        /// exceptions thrown by the notice itself.
        /// </summary>
        private void SendDematPrescription_Ok(string xmlMwPrescription, string notifyMessage, string internalMessage, string xmlInternalResponse)
        {
            try
            {
                if (SendDematPrescription_Ok_core(xmlMwPrescription, xmlInternalResponse))
                {
                    DematUtils.DoNotify(NotifyType.Information, SendDematPrescriptionOkMessage);
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message, ex);
                DematUtils.WarningDispatch(responseMetadata, MethodBase.GetCurrentMethod().Name, "PRESCRIZIONE INVIATA CON SUCCESSO." + Environment.NewLine + "IMPOSSIBILE VISUALIZZARE IL PROMEMORIA/CODICE DI AUTENTICAZIONE." + Environment.NewLine + Environment.NewLine + MSG_HELP_DESK, "fallita process response: prescrizione inviata ma promemoria non visualizzabile: " + ex.Message);
            }
        }
        /// <summary>
        /// Handles a response accepted with warnings like a success, then raises a warning
        /// dispatch. Notify "X" yields "Prescrizione accettata con avvisi: " with a new line and
        /// then "X". Nothing is dispatched when the core already reported a failure.
        /// </summary>
        private void SendDematPrescription_WarningError(string xmlMwPrescription, string notifyMessage, string internalMessage, string xmlInternalResponse)
        {
            var newInternalMessage = string.Empty;
            try
            {
                if (SendDematPrescription_Ok_core(xmlMwPrescription, xmlInternalResponse))
                {
                    if (!string.IsNullOrEmpty(notifyMessage))
                    {
                        newInternalMessage = ": " + Environment.NewLine + notifyMessage;
                    }
                    DematUtils.WarningDispatch(responseMetadata, MethodBase.GetCurrentMethod().Name, "Prescrizione accettata con avvisi" + newInternalMessage, "Prescrizione accettata con warning" + newInternalMessage);
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message, ex);
                DematUtils.WarningDispatch(responseMetadata, MethodBase.GetCurrentMethod().Name, "PRESCRIZIONE INVIATA CON SUCCESSO." + Environment.NewLine + "IMPOSSIBILE VISUALIZZARE IL PROMEMORIA/CODICE DI AUTENTICAZIONE." + Environment.NewLine + Environment.NewLine + MSG_HELP_DESK, "fallita process response: prescrizione inviata ma promemoria non visualizzabile: " + ex.Message);
            }
        }
        /// <summary>
        /// On a timeout in a project that needs a cancellation, it cancels through
        /// DoDematCancellation with GenesisType.AsyncTimeoutError, using AssignedIup as the NRE.
        /// This only works when the IUP was preassigned. Either way, the dialog handling then gets
        /// the original send status, although responseMetadata may already hold the cancellation
        /// status.
        /// </summary>
        private void SendDematPrescription_Failure(ServerResponseStatusType serverResponseStatusType, string xmlMwPrescription, string notifyMessage, string internalMessage)
        {
            if (serverResponseStatusType.Equals(ServerResponseStatusType.TIMEOUT_ERROR) && IsCancellationRequiredOnPrescriptionTimeout())
            {
                if (this.IsIupRequiredForDemat())
                {
                    var iup = this.responseMetadata.AssignedIup;
                    // fasciaC is read here only from the prescription data, with a trimmed,
                    // case-insensitive "false" in Concesso_ssn. Main's cancellation branch reads
                    // ConcessoSSN first.
                    var fasciaC = this.prescriptionData.Impegnativa.Concesso_ssn.Trim().ToLower().Equals("false");
                    this.DoDematCancellation(GenesisType.AsyncTimeoutError, iup, string.Empty, string.Empty, fasciaC);
                }
                else
                {
                    LogError("Cancellazione su TimeoutError non fattibile perchè iup non preassegnato in questo progetto!");

                }
            }
            ProcessPrescriptionReponseDialogManagerOnFailure(serverResponseStatusType, MethodBase.GetCurrentMethod().Name, xmlMwPrescription, notifyMessage, internalMessage);
        }

        /// <summary>
        /// DONE_DO_RED means the server accepted the request but asked for a red prescription. It
        /// is recorded with GenesisType.AsyncPrescriptionRejectionForceToRed.
        /// </summary>
        private void SendDematPrescription_Ok_Do_Red(string xmlMwPrescription, string notifyMessage, string internalMessage)
        {
            DoRedPrescription(GenesisType.AsyncPrescriptionRejectionForceToRed, notifyMessage, "dematerializzata trasformata in rossa su richiesta del server.");
        }

        /// <summary>
        /// Marks the cancellation as done with a fixed Note and a local timestamp. Only for
        /// "SARDEGNA" does it also store a secondary-cancellation payload, built from the original
        /// impegnativa XML, as the rowData regional parameter. A failure becomes a warning and
        /// returns false.
        /// </summary>
        private bool SendDematCancellation_Ok_core(string xmlMwCancellation, string xmlInternalResponse)
        {
            try
            {
                responseMetadata.Note = "CANCELLATA CON SUCCESSO";
                responseMetadata.TimeLast = DateTime.Now;

                if (this.projectId.Equals("SARDEGNA"))
                {
                    var rowData = GetXmlExternalForSecondaryCancellation(this.xmlImpegnativaMw);
                    responseMetadata.RegionalParameters.AddParameter("rowData", rowData);
                }

                return true;
            }
            catch (Exception ex)
            {
                DematUtils.WarningDispatch(responseMetadata, MethodBase.GetCurrentMethod().Name, "ANNULLAMENTO INVIATO CON SUCCESSO." + Environment.NewLine + "PROBLEMI NELLA GESTIONE DEL PDS.DB3." + Environment.NewLine + Environment.NewLine + MSG_HELP_DESK, "fallita process response: prescrizione cancellata ma problemi nella gestione del pds.db3: " + ex.Message);
                return false;
            }
        }
        private void SendDematCancellation_Ok(GenesisType genesisType, string xmlMwCancellation, string notifyMessage, string internalMessage, string xmlInternalResponse)
        {
            try
            {
                if (SendDematCancellation_Ok_core(xmlMwCancellation, xmlInternalResponse))
                {
                    // An automatic cancellation after a timeout gives no notice. The user only
                    // sees the outcome of the failed send.
                    if (genesisType != GenesisType.AsyncTimeoutError)
                    {
                        var tipoDematPrescrizioneErogata = responseMetadata.RegionalParameters.GetParameter("TipoDematPrescrizioneErogata");

                        // "dematerializzata " is included only when the
                        // TipoDematPrescrizioneErogata parameter starts with DS2_. The stored
                        // authentication code follows in parentheses, as in "Prescrizione
                        // dematerializzata cancellata con successo (CODE)".
                        var cancellationOk = "Prescrizione " + (tipoDematPrescrizioneErogata.StartsWith(DataSetVersionType.DS2_) ? "dematerializzata " : string.Empty) + "cancellata con successo";
                        cancellationOk += " (" + responseMetadata.ReturnedAuthenticationCode + ")";

                        DematUtils.DoNotify(NotifyType.Information, cancellationOk);
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("PROBLEMI NELLA GESTIONE DEL PDS.DB3.", ex);
                DematUtils.WarningDispatch(responseMetadata, MethodBase.GetCurrentMethod().Name, "ANNULLAMENTO INVIATO CON SUCCESSO." + Environment.NewLine + "PROBLEMI NELLA GESTIONE DEL PDS.DB3." + Environment.NewLine + Environment.NewLine + MSG_HELP_DESK, "fallita process response: prescrizione cancellata ma problemi nella gestione del pds.db3: " + ex.Message);
            }
        }
        /// <summary>
        /// A cancellation accepted with warnings gets the same core handling as a success. It is
        /// then reported as a warning, with the server's notify text after ": " and a new line.
        /// </summary>
        private void SendDematCancellation_WarningError(string xmlMwCancellation, string notifyMessage, string internalMessage, string xmlInternalResponse)
        {
            var newInternalMessage = string.Empty;
            try
            {
                if (SendDematCancellation_Ok_core(xmlMwCancellation, xmlInternalResponse))
                {
                    if (!string.IsNullOrEmpty(notifyMessage))
                    {
                        newInternalMessage = ": " + Environment.NewLine + notifyMessage;
                    }
                    DematUtils.WarningDispatch(responseMetadata, MethodBase.GetCurrentMethod().Name, "Cancellazione accettata con avvisi" + newInternalMessage, "cancellazione accettata con warning" + newInternalMessage);
                }
            }
            catch (Exception ex)
            {
                LogError("PROBLEMI NELLA GESTIONE DEL PDS.DB3.", ex);
                DematUtils.WarningDispatch(responseMetadata, MethodBase.GetCurrentMethod().Name, "ANNULLAMENTO INVIATO CON SUCCESSO." + Environment.NewLine + "PROBLEMI NELLA GESTIONE DEL PDS.DB3." + Environment.NewLine + Environment.NewLine + MSG_HELP_DESK, "fallita process response: prescrizione cancellata ma problemi nella gestione del pds.db3: " + ex.Message);
            }
        }
        /// <summary>
        /// User text: a timeout line, then the server notify text in parentheses on its own line if
        /// there is one, then a blank line and a retry hint. Internal text "x" becomes "il server
        /// non risponde (timeout error: x)".
        /// </summary>
        private void SendDematCancellation_TimeoutError(string xmlMwCancellation, string notifyMessage, string internalMessage)
        {
            notifyMessage = "Fallita cancellazione impegnativa dematerializzata: il server non risponde." + Environment.NewLine + (notifyMessage != string.Empty ? "(" + notifyMessage + ")" + Environment.NewLine : string.Empty) + Environment.NewLine + "Riprovare in un secondo momento.";
            internalMessage = internalMessage != string.Empty ? ": " + internalMessage : string.Empty;
            DematUtils.AbortCancellation(responseMetadata, MethodBase.GetCurrentMethod().Name, notifyMessage, "il server non risponde (timeout error" + internalMessage + ")");
        }
        /// <summary>
        /// Same layout as the timeout handler, with connection wording. Internal text "x" becomes
        /// "il server non risponde (server out: x)".
        /// </summary>
        private void SendDematCancellation_ServerError(string xmlMwCancellation, string notifyMessage, string internalMessage)
        {
            notifyMessage = "Fallita cancellazione impegnativa dematerializzata: problemi di connessione al server." + Environment.NewLine + (notifyMessage != string.Empty ? "(" + notifyMessage + ")" + Environment.NewLine : string.Empty) + Environment.NewLine + "Riprovare in un secondo momento.";
            internalMessage = internalMessage != string.Empty ? ": " + internalMessage : string.Empty;
            DematUtils.AbortCancellation(responseMetadata, MethodBase.GetCurrentMethod().Name, notifyMessage, "il server non risponde (server out" + internalMessage + ")");
        }
        /// <summary>
        /// First records a suspension that must not be sent, with genesis
        /// AsyncPrescriptionRejectionForceToRed and the server notify text. Then it aborts the
        /// cancellation with "rifiutata" wording. Both calls write to the same responseMetadata, in
        /// that order.
        /// </summary>
        private void SendDematCancellation_RejectedError(string xmlMwCancellation, string notifyMessage, string internalMessage)
        {
            DematUtils.SuspendPrescription(responseMetadata, AsyncQueueManagementChoiceType.Dont_Send_Prescription, GenesisType.AsyncPrescriptionRejectionForceToRed.ToString(), notifyMessage, string.Empty, string.Empty);

            notifyMessage = "Cancellazione dematerializzata rifiutata dal server" + Environment.NewLine + (notifyMessage != string.Empty ? "(" + notifyMessage + ")" : string.Empty);
            internalMessage = "cancellazione rifiutata dal server" + (internalMessage != string.Empty ? ": " + internalMessage : string.Empty);
            DematUtils.AbortCancellation(responseMetadata, MethodBase.GetCurrentMethod().Name, notifyMessage, internalMessage);
        }

        /// <summary>
        /// Maps a failed send status to a genesis type, a queue choice, a red-print reason and a
        /// notification message. The callers in this class pass only timeout, server-out,
        /// REJECTED_ERROR and REJECTED. In async mode it suspends and returns. Otherwise the dialog
        /// manager's answer sends again, prints red, or deletes the dispatch and asks for the
        /// impegnativa to be aborted.
        /// </summary>
        protected void ProcessPrescriptionReponseDialogManagerOnFailure(ServerResponseStatusType serverResponseStatusType, string functionName, string xmlMwPrescription, string notifyMessage, string internalMessage)
        {
            var toBePrinted = string.Empty;
            // These two texts become the internal message of the red prescription when the dialog
            // manager chooses Print_Red. Connection errors quote the internal message, and
            // rejections quote the server's notify message.
            var toBePrinted_connectionError = "problemi di connettività (" + internalMessage + ") -> dematerializzata trasformata in rossa dal medico";
            var toBePrinted_rejected = "dematerializzata scartata dal server (" + notifyMessage + ") e trasformata in rossa dal medico";

            var toBePrescriptionNotificationMessage = string.Empty;
            var toBePrescriptionAuditMessage = internalMessage;
            var toBePrescriptionInformation = notifyMessage;
            var toBeForceReason = string.Empty;

            var dialogManagerChoiceType = AsyncQueueManagementChoiceType.Dont_Send_Prescription;
            var toBeGenesisType = default(GenesisType);

            // Connection problems are shown at once as a warning. With async handling on, the
            // project's configured choice applies; with it off, the choice is to print red. The
            // audit message doubles as the notification.
            if (serverResponseStatusType.Equals(ServerResponseStatusType.QI40_SERVER_OUT) || serverResponseStatusType.Equals(ServerResponseStatusType.TIMEOUT_ERROR))
            {
                if (!string.IsNullOrEmpty(notifyMessage))
                {
                    DematUtils.DoNotify(NotifyType.Warning, notifyMessage);
                }
                toBeGenesisType = GenesisType.AsyncConnectionError;

                dialogManagerChoiceType = asyncPdsQueueManagment ? projectChooseTypesOnConnectionError : AsyncQueueManagementChoiceType.Option_Connection_Error_Print_Red;
                toBePrinted = toBePrinted_connectionError;

                toBePrescriptionNotificationMessage = toBePrescriptionAuditMessage;
            }
            else if (serverResponseStatusType.Equals(ServerResponseStatusType.REJECTED_ERROR))
            {
                toBeGenesisType = GenesisType.AsyncPrescriptionRejectionForceToRed;

                dialogManagerChoiceType = AsyncQueueManagementChoiceType.Option_Rejection_Error_Force_To_Red;
                toBePrinted = toBePrinted_rejected;

                toBePrescriptionNotificationMessage = toBePrescriptionInformation;

                toBeForceReason = GetReasonToForcePrescription(xmlMwPrescription);
            }
            else if (serverResponseStatusType.Equals(ServerResponseStatusType.REJECTED))
            {
                toBeGenesisType = GenesisType.AsyncPrescriptionRejectionForceToRed;

                // A plain rejection becomes Option_Rejection_Force when the project prints
                // rejected prescriptions without sending them, and Option_Rejection otherwise.
                if (IsRejectedDematPrescriptionToBePrintButNotToBeSend())
                {
                    dialogManagerChoiceType = AsyncQueueManagementChoiceType.Option_Rejection_Force;
                }
                else
                {
                    dialogManagerChoiceType = AsyncQueueManagementChoiceType.Option_Rejection;
                }
                toBePrinted = toBePrinted_rejected;

                toBePrescriptionNotificationMessage = toBePrescriptionInformation;
            }


            // The long user-facing text depends only on the chosen option, the pre XML contents
            // and the notify message. See GetMessageBaseOnProcessPrescriptionResponse.
            string toBeReasonForForcePrintString = GetMessageBaseOnProcessPrescriptionResponse(dialogManagerChoiceType, xmlMwPrescription, notifyMessage);
            var nextAction = DialogManagerActionType.None;

            // In async mode the suspension is the whole outcome. nextAction is not used, and no
            // red prescription or retry follows here.
            if (asyncPdsQueueManagment)
            {                
                DematUtils.SuspendPrescription(responseMetadata, dialogManagerChoiceType, toBeGenesisType.ToString(), toBePrescriptionNotificationMessage, toBeReasonForForcePrintString, toBeForceReason);
                return;
            }
            else
            {
                var fasciaC = this.prescriptionData.Impegnativa.Concesso_ssn.Trim().ToLower().Equals("false");
                nextAction = MilleUtils.DialogManagerOnProcessPrescriptionResponse(dialogManagerChoiceType, toBeReasonForForcePrintString, this.sessionParameters, projectId, fasciaC);
            }

            #region NextAction
            #region do demat prescription
            // Send_Prescription re-runs the whole pipeline from the stored impegnativa, including
            // the IUP fetch and the send, inside this same call.
            if (nextAction == DialogManagerActionType.Send_Prescription)
            {
                DoDematPrescription();
            }
            #endregion
            #region do red prescription
            else if (nextAction == DialogManagerActionType.Print_Red)
            {
                DoRedPrescription(toBeGenesisType, string.Empty, toBePrinted);
            }
            #endregion
            #region error
            else
            {
                DematUtils.DeleteDispatch(responseMetadata, functionName, "prescrizione annullata dall'utente", "prescrizione annullata dall'utente (" + internalMessage + ")");
                responseMetadata.RequestedActionAbortImpegnativa = true;
            }
            #endregion
            #endregion
        }

        /// <summary>
        /// Success counterpart of the failure dialog: it maps the chosen option to a data-set
        /// version. In async mode it suspends with the project's force reason, then forces
        /// Just_Print_It, so the version always becomes DS22. Otherwise the dialog answer gives
        /// DS20, DS21 or DS22, and any other answer leaves the version unchanged.
        /// </summary>
        protected void ProcessPrescriptionReponseDialogManagerOnSuccess(AsyncQueueManagementChoiceType asyncQueueManagementChoiceType, string xmlMwPrescription)
        {
            string reasonForForcePrintString = GetMessageBaseOnProcessPrescriptionResponse(asyncQueueManagementChoiceType, xmlMwPrescription, string.Empty);

            var nextAction = DialogManagerActionType.None;

            if (asyncPdsQueueManagment)
            {
                DematUtils.SuspendPrescription(this.responseMetadata, asyncQueueManagementChoiceType, string.Empty, string.Empty, reasonForForcePrintString, GetReasonToForcePrescription(xmlMwPrescription));
                nextAction = DialogManagerActionType.Don_t_Send_Prescription_AND_Just_Print_It;
            }
            else
            {
                var fasciaC = this.prescriptionData.Impegnativa.Concesso_ssn.Trim().ToLower().Equals("false");
                nextAction = MilleUtils.DialogManagerOnProcessPrescriptionResponse(asyncQueueManagementChoiceType, reasonForForcePrintString, this.sessionParameters, this.projectId, fasciaC);
            }

            #region CASE SUCCESS_OPTION_STEADY


            if (nextAction == DialogManagerActionType.Don_t_Send_Prescription)
            {
                responseMetadata.DataSetVersion = DataSetVersionType.DS20;
            }
            else if (nextAction == DialogManagerActionType.Don_t_Send_Prescription_BUT_Suspend_It)
            {
                // errore di connessione con decadenza-> send non fatta ma prescrizione allineabile a pds
                responseMetadata.DataSetVersion = DataSetVersionType.DS21;
            }
            else if (nextAction == DialogManagerActionType.Don_t_Send_Prescription_AND_Just_Print_It)
            {
                responseMetadata.DataSetVersion = DataSetVersionType.DS22;
            }
            #endregion
        }
        #endregion
        /// <summary>
        /// Builds the three user texts and returns one of them for the option. Connection-type
        /// options, WaitForUserSelection and Send_Prescription get the connection text;
        /// Option_Rejection_Error_Force_To_Red, Option_Rejection and Option_Rejection_Force get the
        /// rejection text; the Success options get the success text. Any other option is logged and
        /// gives an empty string.
        /// </summary>
        private string GetMessageBaseOnProcessPrescriptionResponse(AsyncQueueManagementChoiceType chooseType, string xmlMwPrescription, string notifyMessage)
        {
            var patientFullName = GetPatientFullNameFromXmlMwPrescription(xmlMwPrescription);
            var prescriptionList = GetPrescriptionListFromXmlMwPrescription(xmlMwPrescription);

            // Prescription names joined by "|" become bullet lines, so "A|B" is printed as " - A",
            // a new line, then " - B". A notify message containing "timeout" in any case selects
            // the timeout wording. notifyMessage must not be null, because ToLower is called on
            // it.
            var toBePrinted_connectionError = "Il Servizio di Accoglienza " + this.TipoServizioAccoglienza + (notifyMessage.ToLower().Contains("timeout") ? " non è raggiungibile per Timeout. " : " non è al momento raggiungibile. ") + Environment.NewLine +
                                               "L'impegnativa, relativa all'assistito " + patientFullName + ", contenente:" + Environment.NewLine +
                                               Environment.NewLine +
                                               " - " + prescriptionList.Replace("|", Environment.NewLine + " - ") + Environment.NewLine +
                                               Environment.NewLine +
                                               "non è stata inviata." + Environment.NewLine;

            var toBePrinted_rejected = "Il Servizio di Accoglienza Regionale/Centrale ha rifiutato l'impegnativa, relativa all'assistito " + patientFullName + " contenente:" + Environment.NewLine +
                                        Environment.NewLine +
                                        " - " + prescriptionList.Replace("|", Environment.NewLine + " - ") + Environment.NewLine +
                                        Environment.NewLine +
                                        (!string.IsNullOrWhiteSpace(notifyMessage) ? "(" + notifyMessage?.Trim() + ")" + Environment.NewLine : string.Empty);

            var toBePrinted_success = "L'impegnativa relativa all'assistito " + patientFullName + " contenente:" + Environment.NewLine +
                                       Environment.NewLine +
                                       " - " + prescriptionList.Replace("|", Environment.NewLine + " - ") + Environment.NewLine +
                                       Environment.NewLine +
                                       "é stata dematerializzata con successo." + Environment.NewLine;

            #region internals
            if (chooseType == AsyncQueueManagementChoiceType.Option_Connection_Error_Suspend_Prescription)
                return toBePrinted_connectionError;
            if (chooseType == AsyncQueueManagementChoiceType.Option_Connection_Error_Print_Red)
                return toBePrinted_connectionError;
            if (chooseType == AsyncQueueManagementChoiceType.Option_Connection_Error_Do_Red_Later)
                return toBePrinted_connectionError;
            if (chooseType == AsyncQueueManagementChoiceType.Option_Rejection_Error_Force_To_Red)
                return toBePrinted_rejected;
            if (chooseType == AsyncQueueManagementChoiceType.Option_Rejection_Error_Force_To_Red_Print_Now_Send_Later)
                return toBePrinted_connectionError;
            if (chooseType == AsyncQueueManagementChoiceType.Option_Rejection_Error_Force_To_Red_Do_Red_Later)
                return toBePrinted_connectionError;

            if (chooseType == AsyncQueueManagementChoiceType.Option_Rejection)
                return toBePrinted_rejected;
            if (chooseType == AsyncQueueManagementChoiceType.Option_Rejection_Force)
                return toBePrinted_rejected;

            if (chooseType == AsyncQueueManagementChoiceType.WaitForUserSelection)
                return toBePrinted_connectionError;
            if (chooseType == AsyncQueueManagementChoiceType.Send_Prescription)
                return toBePrinted_connectionError;
            if (chooseType == AsyncQueueManagementChoiceType.Success_Option_Steady)
                return toBePrinted_success;
            if (chooseType == AsyncQueueManagementChoiceType.Success_Option_Force)
                return toBePrinted_success;
            #endregion

            LogError("chooseType di tipo non gestito (" + chooseType.ToString() + ")");
            return string.Empty;
        }
        #endregion

        #region Get XML
        /// <summary>
        /// Instance overload: it supplies the current regional parameters, actors and log delegates
        /// to the static version.
        /// </summary>
        protected string ModifyMwPrescription(string projectId, string xmlMwPrescriptionPre, string iupForDematPrescription)
        {
            return ModifyMwPrescription(projectId, xmlMwPrescriptionPre, iupForDematPrescription, this.responseMetadata.RegionalParameters, this.titolareAssistito, this.firmatarioRicetta, this.intestatarioRicetta, this.DelegateLogFunction, this.DelegateLogFileFunction);
        }
        /// <summary>
        /// The root element name of the pre XML is the prefix of every path written here. For a
        /// root R, the IUP goes to R/Elenco_impegnative/IMPEGNATIVA/demat_iup. Missing actors are
        /// only logged, and MilleUtils.GetMwPrescriptionPost still gets them. Any failure is logged
        /// and rethrown as a plain Exception with the message, which callers turn into red or an
        /// empty result.
        /// </summary>
        private static string ModifyMwPrescription(string projectId, string xmlMwPrescriptionPre, string iupForDematPrescription, Dictionary<string, string> regionalParameters, Practitioner titolareAssistito, Practitioner firmatarioRicetta, Practitioner intestatarioRicetta, LogExFunction log, LogFileFunction logFile)
        {
            var xmlMwPrescriptionPost = string.Empty;

            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(xmlMwPrescriptionPre);
                string typeXsl = xmlDocument.DocumentElement.Name;


                if (titolareAssistito == null && log != null)
                {
                    log("titolare paziente non definito", LogLevel.ERROR, string.Empty, null);
                }
                if (firmatarioRicetta == null && log != null)
                {
                    log("firmatario invio non definito", LogLevel.ERROR, string.Empty, null);
                }
                if (intestatarioRicetta == null && log != null)
                {
                    log("intestatario invio non definito", LogLevel.ERROR, string.Empty, null);
                }
                // The parsed pre document was only needed for its root name. The post document
                // comes back as a new XmlDocument and replaces it.
                xmlDocument = MilleUtils.GetMwPrescriptionPost(projectId, xmlMwPrescriptionPre, regionalParameters, titolareAssistito, firmatarioRicetta, intestatarioRicetta);
                xmlDocument = MilleUtils.SetValue(xmlDocument, typeXsl + "/Elenco_impegnative/IMPEGNATIVA/demat_iup", iupForDematPrescription);

                // The optional AddonTitolarePaziente and elenco_cf_fittizi regional values are
                // copied under Intestazione/MEDICO_TITOLARE/MMG only when they are non-empty.
                var addonTitolarePaziente = regionalParameters.GetParameter("AddonTitolarePaziente");
                if (!string.IsNullOrEmpty(addonTitolarePaziente))
                {
                    xmlDocument = MilleUtils.SetValue(xmlDocument, typeXsl + "/Intestazione/MEDICO_TITOLARE/MMG/Addon", addonTitolarePaziente);
                }

                var elencoCfFittizi = regionalParameters.GetParameter("elenco_cf_fittizi");
                if (!string.IsNullOrEmpty(elencoCfFittizi))
                {
                    xmlDocument = MilleUtils.SetValue(xmlDocument, typeXsl + "/Intestazione/MEDICO_TITOLARE/MMG/elenco_cf_fittizi", elencoCfFittizi);
                }

                xmlMwPrescriptionPost = xmlDocument.InnerXml;
                if (logFile != null)
                {
                    logFile(xmlMwPrescriptionPost, "pds_mw_prescription_post.xml", true);
                }
            }
            catch (Exception ex)
            {
                if (log != null)
                {
                    log("fallita modify xml mw prescription: " + ex.Message, LogLevel.ERROR, string.Empty, ex);
                }
                throw new Exception("fallita modify xml mw prescription: " + ex.Message);
            }
            return xmlMwPrescriptionPost;
        }

        /// <summary>
        /// Builds the Publ_Cancellazione document sent for a cancellation. It holds the current
        /// date and time, one IMPEGNATIVA with concesso_ssn and either the NRE or the NRBE with its
        /// PIN, a genesis_type, the sending software, four professionals and the patient's fiscal
        /// code. Both out messages are always empty.
        /// </summary>
        private string GetXmlMwCancellation(GenesisType genesisType, string nreForCancellation, string nrbeForCancellation, string pinNrbeForCancellation, bool fasciaC, out string notifyMessage, out string internalMessage)
        {
            notifyMessage = string.Empty;
            internalMessage = string.Empty;

            string cfPaziente;

            // The patient's own fiscal code comes first. When it is empty, the
            // CodiceFiscalePaziente regional parameter is used instead.
            cfPaziente = paziente.CodiceFiscale;
            if (string.IsNullOrEmpty(cfPaziente))
            {
                cfPaziente = responseMetadata.RegionalParameters.GetParameter("CodiceFiscalePaziente");
            }

            var Publ_Cancellazione = "Publ_Cancellazione";

            var xmlDocument = new XmlDocument();

            XmlNode Funzione_Dematerializzazione = xmlDocument.CreateElement(Publ_Cancellazione);
            xmlDocument.AppendChild(Funzione_Dematerializzazione);

            #region Intestazione
            //
            // Nodo Intestazione con data\ora cancellazione
            //

            var now = DateTime.Now;

            XmlNode Intestazione = xmlDocument.CreateElement("Intestazione");

                XmlNode Data = xmlDocument.CreateElement("data_cancellazione");
                Data.InnerText = now.ToString("yyyy-MM-dd");
                Intestazione.AppendChild(Data);

                XmlNode Ora = xmlDocument.CreateElement("ora_cancellazione");
                Ora.InnerText = now.ToString("HH:mm:ss");
                Intestazione.AppendChild(Ora);

            Funzione_Dematerializzazione.AppendChild(Intestazione);

            #endregion Intestazione

            #region Nodo Impegnativa
            XmlNode ElencoImpegnative = xmlDocument.CreateElement("Elenco_impegnative");

            XmlNode Impegnativa = xmlDocument.CreateElement("IMPEGNATIVA");

                XmlNode concessoSsn = xmlDocument.CreateElement("concesso_ssn");
                // The flag is negated and lowercased, so a non-SSN prescription (fasciaC true)
                // writes "false" and an SSN one writes "true".
                concessoSsn.InnerText = (!fasciaC).ToString().ToLower();
                Impegnativa.AppendChild(concessoSsn);

                // An SSN cancellation carries only nre. A non-SSN one carries nrbe and pinNrbe,
                // even when one of them is empty.
                if (!fasciaC)
                {
                    XmlNode Nre = xmlDocument.CreateElement("nre");
                    Nre.InnerText = nreForCancellation;
                    Impegnativa.AppendChild(Nre);
                }
                else
                {
                    XmlNode Nrbe = xmlDocument.CreateElement("nrbe");
                    Nrbe.InnerText = nrbeForCancellation;
                    Impegnativa.AppendChild(Nrbe);

                    XmlNode pinNrbe = xmlDocument.CreateElement("pinNrbe");
                    pinNrbe.InnerText = pinNrbeForCancellation;
                    Impegnativa.AppendChild(pinNrbe);
                }
                // Only AsyncMwPrescription ("mw") and AsyncTimeoutError ("demat_timeout_error")
                // have a value. Any other genesis type writes an empty genesis_type node.
                var genesisTypeString = string.Empty;
                if (genesisType == GenesisType.AsyncMwPrescription)
                {
                    genesisTypeString = "mw";
                }
                else if (genesisType == GenesisType.AsyncTimeoutError)
                {
                    genesisTypeString = "demat_timeout_error";
                }
                XmlNode genesisTypeNode = xmlDocument.CreateElement("genesis_type");
                genesisTypeNode.InnerText = genesisTypeString;
                Impegnativa.AppendChild(genesisTypeNode);

                ElencoImpegnative.AppendChild(Impegnativa);

            Funzione_Dematerializzazione.AppendChild(ElencoImpegnative);
            #endregion Nodo Impegnativa

            // This helper returns the document, and the result replaces the local reference before
            // the professionals are added.
            xmlDocument = MilleUtils.AddSoftwareInvianteToMwPrescriptionXd_SAFE(xmlDocument, this.responseMetadata.RegionalParameters);

            #region Medico_INVIANTE e Medico_FIRMATARIO
            // Four professional blocks are added in order: sender (the current user), signer,
            // prescription owner and the patient's holder doctor. Each comes with a description of
            // its role.
            var medicoInviante = this.utenteCorrente;
            string professionistaType;
            string professionistaDescription;
            var functionDescription = "medico che sta eseguendo la cancellazione";
            MilleUtils.AddProfessionistaToXdMwPrescription(xmlDocument, medicoInviante, professionistaType = "MEDICO_INVIANTE", functionDescription);

            var firmatarioRicetta = this.firmatarioRicetta;
            functionDescription = "medico che ha firmato la prescrizione";
            MilleUtils.AddProfessionistaToXdMwPrescription(xmlDocument, firmatarioRicetta, professionistaType = "MEDICO_FIRMATARIO_PRESCRIZIONE", functionDescription);

            var intestatarioRicetta = this.intestatarioRicetta;
            functionDescription = "medico intestatario dell'eventuale NRE della prescrizione";
            MilleUtils.AddProfessionistaToXdMwPrescription(xmlDocument, intestatarioRicetta, professionistaType = "MEDICO_INTESTATARIO_PRESCRIZIONE", functionDescription);

            var medicoTitolarePaziente = this.titolareAssistito;
            professionistaType = "MEDICO_TITOLARE_PAZIENTE";
            professionistaDescription = "medico titolare del paziente";
            MilleUtils.AddProfessionistaToXdMwPrescription(xmlDocument, medicoTitolarePaziente, professionistaType, professionistaDescription);
            #endregion

            #region Nodo Paziente
            if (string.IsNullOrEmpty(cfPaziente))
            {
                cfPaziente = paziente.CodiceFiscale;
            }
            MilleUtils.SetValue(xmlDocument, Publ_Cancellazione + "/Elenco_pazienti/PAZIENTE/PERSONA/codice_fiscale", cfPaziente);
            #endregion

            return xmlDocument.InnerXml;
        }

        /// <summary>
        /// Normalises a reminder into the printStream envelope holding a type node and a value
        /// node. A stream containing fop markup is first rendered to a base64 PDF. If rendering
        /// fails, the error is logged at info level and the original text is kept. A stream that
        /// already starts with "&lt;" and has printStream as its root is returned unchanged.
        /// </summary>
        private string GetXmlPrintStream(string printStream)
        {
            string newInternalMessage;
            try
            {
                if (printStream.Contains("<fo:root"))
                {
                    printStream = MilleUtils.PdfRenderBase64(Resources.XML_COPY, printStream);
                }
            }
            catch (Exception ex)
            {
                newInternalMessage = "Trasformazione del file fop in formato pdf fallita:" + Environment.NewLine + Environment.NewLine + " - " + ex.Message + ".";
                LogInfo(newInternalMessage);
            }
            if (printStream.StartsWith("<") && MilleUtils.DocumentElement(printStream) == "printStream")
            {
                return printStream;
            }
            
            var xmlDocument = new XmlDocument();

            XmlNode root = xmlDocument.CreateElement("printStream");
            xmlDocument.AppendChild(root);

            XmlNode type = xmlDocument.CreateElement("type");
            XmlNode value = xmlDocument.CreateElement("value");

            // The type comes from the leading characters, with pdf, bmp and fop in that order, or
            // jpg when "JFIF" appears anywhere. The fop type only applies when rendering failed
            // and the text still starts with the fop root. An unknown stream is logged, but it is
            // still wrapped with an empty type.
            if (printStream.StartsWith("%PDF"))
            {
                type.InnerText = "pdf";
            }
            else if (printStream.StartsWith("JVBER"))
            {
                type.InnerText = "pdf";
            }
            else if (printStream.StartsWith("BM6"))
            {
                type.InnerText = "bmp";
            }
            else if (printStream.StartsWith("<fo:root"))
            {
                type.InnerText = "fop";
            }
            else if (printStream.Contains("JFIF"))
            {
                type.InnerText = "jpg";
            }
            else
            {
                LogError("Tipo printStream non gestito");
            }

            var resultPrintStream = string.Empty;

            // A stream starting with "JVBER" goes into value as is. Any other stream is UTF-8
            // encoded and then base64 encoded, so a "%PDF..." string is stored base64 encoded.
            if (printStream.StartsWith("JVBER"))
            {
                resultPrintStream = printStream;
            }
            else
            {
                byte[] bytes = Encoding.UTF8.GetBytes(printStream);
                resultPrintStream = Convert.ToBase64String(bytes, 0, bytes.Length);
            }
            value.InnerText = resultPrintStream;

            root.AppendChild(type);
            root.AppendChild(value);
            return xmlDocument.InnerXml;
        }

        /// <summary>
        /// XSL type used to turn the MW XML into the external format, both for the reminder and for
        /// subclasses. Subclasses override it per project.
        /// </summary>
        public virtual Type GetXslForExternalPrescription()
        {
            return MilleUtils.GetXsl("MW_PUBL_IMPEGNATIVA_to_DEMAT_MEF");
        }
        /// <summary>
        /// XSL type used to turn the external XML into the reminder. The base version returns the
        /// same XSL whatever the prescription type.
        /// </summary>
        public virtual Type GetXslForMemo(string prescriptionType)
        {
            return MilleUtils.GetXsl("DEMAT_MEF_to_PROMEMORIA");
        }

        /// <summary>
        /// XPath of the external document's root, used as the prefix for every node that
        /// DoMemoStream reads or adds, as in "//RicettaDemat" followed by "/Nre".
        /// </summary>
        protected virtual string ReminderRootElement()
        {
            return "//RicettaDemat";
        }
        /// <summary>
        /// Relative path of the prescription list under the root. DoMemoStream attaches
        /// TipoAmbulatorio to each child of it.
        /// </summary>
        protected virtual string ReminderPrescriptionElement()
        {
            return "/ElencoPrescrizioni";
        }

        /// <summary>
        /// Builds the reminder when the server sent none. It transforms the MW XML to the external
        /// format, fills in the NRE and authentication code, adds the barcode text nodes and the
        /// optional nodes, attaches TipoAmbulatorio to each prescription line, and then applies the
        /// reminder XSL. The result is the reminder XML as a string.
        /// </summary>
        private string DoMemoStream(string xmlMwPrescription, string authenticationCode, string nre,
                                    string iup, string doctorSurname, string doctorName, string progrPrescr,
                                    string codProdPrest, string tipoAmbulatorio,
                                    string regionalInformation = "", string comunicationForMemo = "")
        {
            var xsl = GetXslForExternalPrescription();

            var xslForMemo = GetXslForMemo(prescriptionData.Impegnativa.Tipo_impegnativa);

            string printStreamXmlString = string.Empty;

            var ricettaDemat = ReminderRootElement();
            var elencoPrescrizioni = ReminderPrescriptionElement();

            // The NRE is split after its fifth character for the two barcodes. A 15-character NRE
            // gives 5 characters plus 10, and a 3-character NRE gives all 3 plus an empty string.
            string nre1 = nre.Substring(0, Math.Min(5, nre.Length));
            string nre2 = nre.Substring(Math.Min(5, nre.Length));

            var xmlExternalPrescription = GetXmlExternalPrescriptionForMemo(xmlMwPrescription, xsl);

            // The logo flag matches "true" in any case. It adds an AggiungiLogo node with "si"
            // under the root.
            if (responseMetadata.RegionalParameters.GetParameter("VenetoBollinoEcofarmacie").ToLower() == "true")
            {
                XmlNode AggiungiLogo = xmlExternalPrescription.CreateElement("AggiungiLogo");
                AggiungiLogo.InnerText = "si";
                xmlExternalPrescription.SelectSingleNode(ricettaDemat).AppendChild(AggiungiLogo);
            }

            // The NRE and authentication code are written only when the XSL produced those nodes.
            // Missing nodes are skipped without error.
            XmlNode specificXmlNode = xmlExternalPrescription.SelectSingleNode(ricettaDemat + "/Nre");
            if (specificXmlNode != null)
            {
                specificXmlNode.InnerText = nre;
            }
            specificXmlNode = xmlExternalPrescription.SelectSingleNode(ricettaDemat + "/CodiceAutenticazione");
            if (specificXmlNode != null)
            {
                specificXmlNode.InnerText = authenticationCode;
            }

            XmlNode Nre3of9_1 = xmlExternalPrescription.CreateElement("Nre3of9_1");
            XmlNode Nre3of9_2 = xmlExternalPrescription.CreateElement("Nre3of9_2");
            XmlNode Iup = xmlExternalPrescription.CreateElement("Iup");

            XmlNode Nre128_1 = xmlExternalPrescription.CreateElement("Nre128_1");
            XmlNode Nre128_2 = xmlExternalPrescription.CreateElement("Nre128_2");

            XmlNode CF3of9 = xmlExternalPrescription.CreateElement("CF3of9");
            XmlNode CF128 = xmlExternalPrescription.CreateElement("CF128");

            XmlNode CF_MEDICO_3of9 = xmlExternalPrescription.CreateElement("CF_MEDICO_3of9");
            XmlNode CF_MEDICO_128 = xmlExternalPrescription.CreateElement("CF_MEDICO_128");

            // The 3 of 9 barcode text is the value with an asterisk on each side, so part "12345"
            // becomes "*12345*".
            Nre3of9_1.InnerText = "*" + nre1 + "*";
            Nre3of9_2.InnerText = "*" + nre2 + "*";

            // Each Code128 value is first encoded with start type C. If the output contains the
            // "Ï" character, it is encoded again with start type B. The same rule applies to the
            // IUP and to both fiscal codes.
            Nre128_1.InnerText = MilleUtils.Code128(nre1, MilleUtils.C128StartType.C);
            if (Nre128_1.InnerText.Contains("Ï"))
            {
                Nre128_1.InnerText = MilleUtils.Code128(nre1, MilleUtils.C128StartType.B);
            }

            Nre128_2.InnerText = MilleUtils.Code128(nre2, MilleUtils.C128StartType.C);
            if (Nre128_2.InnerText.Contains("Ï"))
            {
                Nre128_2.InnerText = MilleUtils.Code128(nre2, MilleUtils.C128StartType.B);
            }

            Iup.InnerText = MilleUtils.Code128(iup, MilleUtils.C128StartType.C);
            if (Iup.InnerText.Contains("Ï"))
            {
                Iup.InnerText = MilleUtils.Code128(iup, MilleUtils.C128StartType.B);
            }


            // When CodiceAssNoCript is missing, the two patient barcode nodes are still appended,
            // with empty text.
            specificXmlNode = xmlExternalPrescription.SelectSingleNode(ricettaDemat + "/CodiceAssNoCript");
            if (specificXmlNode != null)
            {
                string cfAssistito = specificXmlNode.InnerText;
                CF3of9.InnerText = "*" + cfAssistito + "*";
                CF128.InnerText = MilleUtils.Code128(cfAssistito, MilleUtils.C128StartType.C);
                if (CF128.InnerText.Contains("Ï"))
                {
                    CF128.InnerText = MilleUtils.Code128(cfAssistito, MilleUtils.C128StartType.B);
                }
            }
            // CfMedico2 is preferred for the doctor barcode. CfMedico1 is used when CfMedico2 is
            // missing or empty, and the nodes stay empty when neither exists.
            specificXmlNode = xmlExternalPrescription.SelectSingleNode(ricettaDemat + "/CfMedico2");
            if (specificXmlNode == null || string.IsNullOrEmpty(specificXmlNode.InnerText))
            {
                specificXmlNode = xmlExternalPrescription.SelectSingleNode(ricettaDemat + "/CfMedico1");
            }
            if (specificXmlNode != null)
            {
                string cfMedico = specificXmlNode.InnerText;
                CF_MEDICO_3of9.InnerText = "*" + cfMedico + "*";
                CF_MEDICO_128.InnerText = MilleUtils.Code128(cfMedico, MilleUtils.C128StartType.C);
                if (CF_MEDICO_128.InnerText.Contains("Ï"))
                {
                    CF_MEDICO_128.InnerText = MilleUtils.Code128(cfMedico, MilleUtils.C128StartType.B);
                }
            }

            xmlExternalPrescription.SelectSingleNode(ricettaDemat).AppendChild(Nre3of9_1);
            xmlExternalPrescription.SelectSingleNode(ricettaDemat).AppendChild(Nre3of9_2);
            xmlExternalPrescription.SelectSingleNode(ricettaDemat).AppendChild(Nre128_1);
            xmlExternalPrescription.SelectSingleNode(ricettaDemat).AppendChild(Nre128_2);
            xmlExternalPrescription.SelectSingleNode(ricettaDemat).AppendChild(CF3of9);
            xmlExternalPrescription.SelectSingleNode(ricettaDemat).AppendChild(CF128);
            xmlExternalPrescription.SelectSingleNode(ricettaDemat).AppendChild(Iup);
            xmlExternalPrescription.SelectSingleNode(ricettaDemat).AppendChild(CF_MEDICO_3of9);
            xmlExternalPrescription.SelectSingleNode(ricettaDemat).AppendChild(CF_MEDICO_128);

            XmlNode Nominativo = xmlExternalPrescription.CreateElement("Nominativo");
            // Surname, a space, then first name, as the server returned them.
            Nominativo.InnerText = doctorSurname + " " + doctorName;
            xmlExternalPrescription.SelectSingleNode(ricettaDemat).AppendChild(Nominativo);

            if (!string.IsNullOrEmpty(regionalInformation))
            {
                XmlNode RegionalInformation = xmlExternalPrescription.CreateElement("RegionalInformation");
                RegionalInformation.InnerText = regionalInformation;
                xmlExternalPrescription.SelectSingleNode(ricettaDemat).AppendChild(RegionalInformation);
            }
            if (!string.IsNullOrEmpty(comunicationForMemo))
            {
                XmlNode ComunicationForMemo = xmlExternalPrescription.CreateElement("ComunicationForMemo");
                ComunicationForMemo.InnerText = comunicationForMemo;
                xmlExternalPrescription.SelectSingleNode(ricettaDemat).AppendChild(ComunicationForMemo);
            }

            // VersionePromemoria is added only when the metadata option holds a value, so that the
            // XSL can pick a reminder layout.
            var newVersionePromemoria = readOnlyMetadata.OPZIONE_demat_versione_promemoria;
            if (!string.IsNullOrEmpty(newVersionePromemoria))
            {
                XmlNode VersionePromemoria = xmlExternalPrescription.CreateElement("VersionePromemoria");
                VersionePromemoria.InnerText = newVersionePromemoria;
                xmlExternalPrescription.SelectSingleNode(ricettaDemat).AppendChild(VersionePromemoria);
            }

            // One trailing "|" is removed from each list, so "1|2|" becomes "1|2". Without this,
            // Split would produce an empty last entry.
            if (progrPrescr.EndsWith("|"))
            {
                progrPrescr = progrPrescr.Substring(0, progrPrescr.Length - 1);
            }
            if (codProdPrest.EndsWith("|"))
            {
                codProdPrest = codProdPrest.Substring(0, codProdPrest.Length - 1);
            }
            if (tipoAmbulatorio.EndsWith("|"))
            {
                tipoAmbulatorio = tipoAmbulatorio.Substring(0, tipoAmbulatorio.Length - 1);
            }

            var splittedProgrPrescr = progrPrescr.Split('|');
            var splittedTipoAmbulatorio = tipoAmbulatorio.Split('|');

            var index_child = 0;
            // Child nodes are numbered from 1. Each child gets the TipoAmbulatorio at the first
            // position whose progressive number equals its index. With progr "2|1" and tipo "A|B",
            // child 1 gets "B" and child 2 gets "A". Non-numeric entries are ignored, and so are
            // positions with no matching tipo entry.
            foreach (XmlNode child in xmlExternalPrescription.SelectSingleNode(ricettaDemat + elencoPrescrizioni).ChildNodes)
            {
                index_child++;
                for (var i = 0; i < splittedProgrPrescr.Length; i++)
                {
                    int prescrId;
                    if (int.TryParse(splittedProgrPrescr[i], out prescrId))
                    {
                        if (i < splittedTipoAmbulatorio.Length)
                        {
                            XmlNode TipoAmbulatorio_node = xmlExternalPrescription.CreateElement("TipoAmbulatorio");
                            TipoAmbulatorio_node.InnerText = splittedTipoAmbulatorio[i];

                            if (index_child == prescrId)
                            {
                                child.AppendChild(TipoAmbulatorio_node);
                                break;
                            }
                        }
                    }
                }
            }
            // The stored regional provisions overwrite DispReg only when they are non-empty and
            // the XSL produced that node.
            if (!string.IsNullOrEmpty(disposizioniRegionali))
            {
                specificXmlNode = xmlExternalPrescription.SelectSingleNode(ricettaDemat + "/DispReg");
                if (specificXmlNode != null)
                {
                    specificXmlNode.InnerText = disposizioniRegionali;
                }
            }

            LogFile(xmlExternalPrescription.InnerXml, "prescription_for_apply_memo.xml", true);

            var resXml = new XmlDocument();
            var resolver = new XmlEmbeddedResourcesResolver(Properties.Resources.ResourceManager);
            // The reminder XSL runs with a resolver built on the project's ResourceManager, so
            // references from the stylesheet are looked up in the resources.
            resXml.LoadXml(MilleUtils.TransformXml(xmlExternalPrescription.InnerXml, xslForMemo, resolver));

            printStreamXmlString = resXml.InnerXml;

            LogFile(printStreamXmlString, "SOGEI/Promemoria_Test.xml", true);

            return printStreamXmlString;
        }
        
        /// <summary>
        /// Characters that are not valid in XML are removed before the transform, so that the
        /// result can be loaded into an XmlDocument. Subclasses may override the whole transform.
        /// </summary>
        protected virtual XmlDocument GetXmlExternalPrescriptionForMemo(string xmlMwPrescription, Type xslForExternalPrescription)
        {
            xmlMwPrescription = MilleUtils.RemoveXmlInvalidChar(xmlMwPrescription);

            var result = new XmlDocument();

            var resolver = new XmlEmbeddedResourcesResolver(Properties.Resources.ResourceManager);
            result.LoadXml(MilleUtils.TransformXml(xmlMwPrescription, xslForExternalPrescription, resolver));

            return result;
        }

        #region String manipulation for Log
        /// <summary>
        /// Reads NOMEPZ and COGNOMEPZ under NSP_DETAGGI/ASSISTITO and returns the first name with
        /// capitalised words, a space, and the surname in upper case. Any failure is logged, and
        /// whatever was built so far, normally an empty string, is returned.
        /// </summary>
        private string GetPatientFullNameFromXmlMwPrescription(string xmlMwPrescription)
        {
            string patientFullName = string.Empty;
            try
            {
                var xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(xmlMwPrescription);
                string pathPaziente = xmlDocument.DocumentElement.Name + "/NSP_DETAGGI/ASSISTITO";

                patientFullName = MilleUtils.CapitalizeWords(MilleUtils.GetValue(xmlDocument, pathPaziente + "/NOMEPZ"), false) + " " + MilleUtils.GetValue(xmlDocument, pathPaziente + "/COGNOMEPZ").ToUpper();
            }
            catch (Exception ex)
            {
                LogError("problemi nel recupero lista prescrizioni");
                LogError("problemi nel recupero lista prescrizioni", ex);
            }
            return patientFullName;
        }

        /// <summary>
        /// Collects the prescription names joined by "|". It tries exams first, then drugs (using
        /// the printed drug name), then other prescriptions, and the first list with entries wins.
        /// Three exams give "a|b|c", with no trailing separator. XPath positions start at 1.
        /// </summary>
        private string GetPrescriptionListFromXmlMwPrescription(string xmlMwPrescription)
        {
            string prescriptionList = string.Empty;
            try
            {
                var xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(xmlMwPrescription);
                string typeXsl = xmlDocument.DocumentElement.Name;
                string path_lista = typeXsl + "/Elenco_prescrizioni_accertamenti/PRESCRIZIONE_ACCERTAMENTO";
                string prescriptionNameLabel = "nome_prescrizione";

                var occurrences = MilleUtils.GetOccurrences(xmlDocument, path_lista);
                if (occurrences == 0)
                {
                    path_lista = typeXsl + "/Elenco_prescrizioni_farmaci/PRESCRIZIONE_FARMACO";
                    prescriptionNameLabel = "nome_farmaco_stampato";
                    occurrences = MilleUtils.GetOccurrences(xmlDocument, path_lista);

                    if (occurrences == 0)
                    {
                        path_lista = typeXsl + "/Elenco_prescrizioni_varie/PRESCRIZIONE_VARIA";
                        prescriptionNameLabel = "nome_prescrizione";
                        occurrences = MilleUtils.GetOccurrences(xmlDocument, path_lista);
                    }
                }
                for (int i = 1; i <= occurrences; i++)
                {
                    prescriptionList += MilleUtils.GetValue(xmlDocument, path_lista + "[" + i.ToString() + "]/" + prescriptionNameLabel);
                    if (i < occurrences)
                        prescriptionList += "|";
                }
            }
            catch (Exception ex)
            {
                LogError("problemi nel recupero lista prescrizioni");
                LogError("problemi nel recupero lista prescrizioni", ex);
            }
            return prescriptionList;
        }

        /// <summary>
        /// Returns tipo_impegnativa from the first IMPEGNATIVA in upper case. A parse failure is
        /// logged and gives an empty string.
        /// </summary>
        protected string GetPrescriptionTypeFromXmlMwPrescription(string xmlMwPrescription)
        {
            string prescriptionType = string.Empty;
            
            try
            {
                var xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(xmlMwPrescription);

                string path_lista = xmlDocument.DocumentElement.Name + "/Elenco_impegnative/IMPEGNATIVA/tipo_impegnativa";
                prescriptionType = MilleUtils.GetValue(xmlDocument, path_lista).ToUpper();
            }
            catch (Exception ex)
            {
                LogError("problemi nel recupero tipo impegnativa");
                LogError("problemi nel recupero tipo impegnativa", ex);
            }
            return prescriptionType;
        }
        #endregion

        /// <summary>
        /// Server label returned by default. Subclasses override it.
        /// </summary>
        protected virtual string GetNomeServer()
        {
            return "ASL";
        }
        /// <summary>
        /// Fills a cancellation request from an XML with the Publ_Cancellazione layout: the sender
        /// doctor's fiscal code and the NRE. A non-empty PIN is RSA-encrypted with the
        /// certificate's public key and base64 encoded when a certificate is given; otherwise it is
        /// sent as given. An empty PIN leaves pinCode unset. A missing node throws
        /// NullReferenceException when InnerText is read.
        /// </summary>
        protected AnnullaDematServiceReference.AnnullaPrescrittoRichiesta GetMefDematCancellationRequest(string xmlExternalPrescription, string pincode, X509Certificate2 certificate)
        {
            var result = new AnnullaDematServiceReference.AnnullaPrescrittoRichiesta();

            if (!string.IsNullOrEmpty(pincode))
            {
                if (certificate != null)
                {
                    pincode = MilleUtils.EncryptBase64((RSACryptoServiceProvider)certificate.PublicKey.Key, pincode);
                }
                result.pinCode = pincode;
            }

            XmlDocument xmlExternalPrescriptionXmlDocument = new XmlDocument();
            xmlExternalPrescriptionXmlDocument.LoadXml(xmlExternalPrescription);

            result.cfMedico = xmlExternalPrescriptionXmlDocument.SelectSingleNode("//Intestazione/MEDICO_INVIANTE/MMG/PERSONA/codice_fiscale").InnerText;
            result.nre = xmlExternalPrescriptionXmlDocument.SelectSingleNode("//Elenco_impegnative/IMPEGNATIVA/nre").InnerText;

            return result;
        }

        /// <summary>
        /// Non-SSN variant: it adds the patient's fiscal code and uses nrbe instead of nre. The PIN
        /// is handled the same way.
        /// </summary>
        public static AnnullaDematNonSsnServiceReference.AnnullaPrescrittoRicettaBiancaRichiesta GetMefDematNonSsnCancellationRequest(string xmlExternalPrescription, string pincode, X509Certificate2 certificate)
        {
            var result = new AnnullaDematNonSsnServiceReference.AnnullaPrescrittoRicettaBiancaRichiesta();

            if (!string.IsNullOrEmpty(pincode))
            {
                if (certificate != null)
                {
                    pincode = MilleUtils.EncryptBase64((RSACryptoServiceProvider)certificate.PublicKey.Key, pincode);
                }
                result.pinCode = pincode;
            }

            XmlDocument xmlExternalPrescriptionXmlDocument = new XmlDocument();
            xmlExternalPrescriptionXmlDocument.LoadXml(xmlExternalPrescription);

            result.codicePaziente = xmlExternalPrescriptionXmlDocument.SelectSingleNode("//Elenco_pazienti/PAZIENTE/PERSONA/codice_fiscale").InnerText;
            result.cfMedico = xmlExternalPrescriptionXmlDocument.SelectSingleNode("//Intestazione/MEDICO_INVIANTE/MMG/PERSONA/codice_fiscale").InnerText;
            result.nrbe = xmlExternalPrescriptionXmlDocument.SelectSingleNode("//Elenco_impegnative/IMPEGNATIVA/nrbe").InnerText;

            return result;
        }

        /// <summary>
        /// Credentials count as locked only when the password is exactly "_BLOCKED". A null
        /// credentials object throws.
        /// </summary>
        protected bool IsCredenzialiLocked(Credentials credenziali)
        {
            return credenziali.Password == "_BLOCKED";
        }
        /// <summary>
        /// Exception type for subclass timeouts. The message and inner-exception constructors pass
        /// their values to Exception.
        /// </summary>
        [Serializable]
        protected class DematTimeoutException : Exception
        {
            public DematTimeoutException() { }
            public DematTimeoutException(string message) : base(message) { }
            public DematTimeoutException(string message, Exception inner) : base(message, inner) { }
            public DematTimeoutException(
                System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
            {
            }
        }
        #endregion

        /// <summary>
        /// Before the transform, a non-empty PrelievoDomiciliare regional value is lowercased into
        /// prelievo_domiciliare. Any exception is logged when possible, and an empty string is
        /// returned.
        /// </summary>
        public static string APSS_GetXmlExternalPrescription(string xmlMwPrescription, Type xsl, Dictionary<string, string> regionalParams, LogExFunction log)
        {
            string resXml = string.Empty;
            try
            {
                var prelievoDomiciliare = regionalParams.GetParameter("PrelievoDomiciliare");
                if (!string.IsNullOrEmpty(prelievoDomiciliare))
                {
                    xmlMwPrescription = MilleUtils.SetValue(xmlMwPrescription, MilleUtils.DocumentElement(xmlMwPrescription) + "/Elenco_impegnative/IMPEGNATIVA/prelievo_domiciliare", prelievoDomiciliare.ToLower());
                }

                var resolver = new XmlEmbeddedResourcesResolver(Properties.Resources.ResourceManager);
                resXml = MilleUtils.TransformXml(xmlMwPrescription, xsl, resolver);
            }
            catch (Exception ex)
            {
                if (log != null)
                {
                    log("eccezione: " + ex.Message, LogLevel.ERROR, string.Empty, ex);
                }
            }
            return resXml;
        }

        /// <summary>
        /// Transforms the cleaned MW XML into the request. The first CodiceAss node under
        /// InvioPrescrittoRichiesta, matched without regard to case, is replaced by its
        /// RSA-encrypted base64 form when it has text. Both XMLs are then dumped. There is no try
        /// block, so exceptions go to the caller.
        /// </summary>
        public static string VENETO_GetXmlExternalPrescription(string xmlMwPrescription, Type xsl, X509Certificate2 cert, LogExFunction log, LogFileFunction logFile)
        {
            var nodePath = "//InvioPrescrittoRichiesta";
            RSACryptoServiceProvider key = (RSACryptoServiceProvider)cert.PublicKey.Key;
            xmlMwPrescription = MilleUtils.RemoveXmlInvalidChar(xmlMwPrescription);

            var resolver = new XmlEmbeddedResourcesResolver(Properties.Resources.ResourceManager);
            var xmlDocumentMef = new XmlDocument();
            xmlDocumentMef.LoadXml(MilleUtils.TransformXml(xmlMwPrescription, xsl, resolver));

            XmlNode codAssNode = MilleUtils.GetCaseInsensitiveXmlNode(xmlDocumentMef, nodePath, "CodiceAss");

            if (codAssNode != null && !string.IsNullOrEmpty(codAssNode.InnerText))
            {
                codAssNode.InnerText = MilleUtils.EncryptBase64(key, codAssNode.InnerText);
            }

            if (logFile != null)
            {
                logFile(xmlMwPrescription, "SOGEI/XML_MW_DEMAT.xml", true);
                logFile(xmlDocumentMef.InnerXml, "SOGEI/XML_DOGE_DEMAT.xml", true);
            }

            return xmlDocumentMef.InnerXml;
        }

        /// <summary>
        /// Null-safe: it returns false when there is no response metadata, no regional parameters
        /// or no IsMillelight value. Otherwise it returns what StringToLogic makes of the stored
        /// value.
        /// </summary>
        public bool IsDematMillelight()
        {
            return responseMetadata?.RegionalParameters?.GetParameter("IsMillelight")?.StringToLogic() ?? false;
        }
    }
}
