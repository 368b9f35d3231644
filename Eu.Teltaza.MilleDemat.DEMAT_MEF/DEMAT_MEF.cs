/*
 * Sends and cancels national dematerialised prescriptions as a DEMAT_BASE plug-in. The overrides
 * turn the MW prescription into RicettaDemat XML through a compiled stylesheet and replace the
 * patient's tax code with its RSA ciphertext. SendDematPrescription then copies that XML into the
 * SOAP request by property name and calls the SSN or the non-SSN service. The serialized receipt
 * goes to ProcessPrescriptionResponse, and cancellations follow the same path through
 * SendDematCancellation. A returned receipt is graded by Outcome, and a thrown exception by
 * Failure. Credentials come from credenzialiPerDemat, and each service address is a configured
 * test URL or else the ConfigurationsProvider default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services.Protocols;
using System.Xml;
using Eu.Teltaza.MilleCommons.Beans;
using Eu.Teltaza.MilleCommons.Beans.Beans;
using Eu.Teltaza.MilleCommons.Utility;
using Eu.Teltaza.MilleDemat.InvioPrescrittoServiceReference;

namespace Eu.Teltaza.MilleDemat
{
    /// <summary>
    /// Ricetta dematerializzata nazionale: invio e annullamento con i servizi MEF/SOGEI,
    /// ricetta SSN (NRE e codice di autenticazione) e ricetta bianca non SSN (NRBE e PIN)
    /// </summary>
    public class DEMAT_MEF : DEMAT_BASE
    {
        /// <summary>
        /// Result codes in the receipts: "0000" is done and "0001" is done with warnings. Outcome
        /// treats any other value as rejected.
        /// </summary>
        private const string ESITO_OK = "0000";
        private const string ESITO_OK_CON_AVVISI = "0001";

        /// <summary>
        /// Loaded once per process from an embedded resource. Its public key encrypts both the
        /// patient's tax code and the PIN.
        /// </summary>
        private static readonly X509Certificate2 SogeiCertificate = new X509Certificate2(MillePatients.Properties.Resources.SanitelCF);

        protected override bool IsIupRequiredForDemat() => false;
        protected override bool IsIupRequiredForRed() => false;
        protected override bool IsCancellationRequiredOnPrescriptionTimeout() => false;
        protected override bool IsRejectedDematPrescriptionToBePrintButNotToBeSend() => false;
        protected override bool IsLoginRequested() => false;

        /// <summary>
        /// Inviabile se contiene almeno un accertamento o un farmaco
        /// </summary>
        protected override bool IsThisDematPrescriptionAllowed(string xmlMwPrescriptionPre)
        {
            // The root name is taken from the document, so only the two list paths below it
            // matter. One accertamento or one farmaco is enough to return true.
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xmlMwPrescriptionPre);
            string root = xmlDocument.DocumentElement.Name;
            return MilleUtils.GetOccurrences(xmlDocument, root + "/Elenco_prescrizioni_accertamenti/PRESCRIZIONE_ACCERTAMENTO")
                + MilleUtils.GetOccurrences(xmlDocument, root + "/Elenco_prescrizioni_farmaci/PRESCRIZIONE_FARMACO") > 0;
        }

        /// <summary>
        /// RicettaDemat con il codice fiscale dell'assistito cifrato con il certificato SOGEI
        /// </summary>
        protected override string GetXmlExternalPrescription(string xmlMwPrescription, out string notifyMessage, out string internalMessage)
        {
            notifyMessage = string.Empty;
            internalMessage = string.Empty;
            var ricetta = new XmlDocument();
            // Characters XML cannot hold are stripped before parsing, so a stray control character
            // in free text does not make the transform's reader throw.
            ricetta.LoadXml(MilleUtils.TransformXml(MilleUtils.RemoveXmlInvalidChar(xmlMwPrescription), GetXslForExternalPrescription(), null));
            // The tax code is looked up case-insensitively below the reminder root. If it is
            // missing or empty, an empty result is returned and the reason goes into
            // internalMessage.
            XmlNode codiceAss = MilleUtils.GetCaseInsensitiveXmlNode(ricetta, ReminderRootElement(), "CodiceAss");
            if (string.IsNullOrEmpty(codiceAss?.InnerText))
            {
                internalMessage = "codice fiscale dell'assistito mancante";
                return string.Empty;
            }
            // The plain tax code is overwritten in place with the base64 RSA ciphertext before the
            // XML is returned.
            codiceAss.InnerText = MilleUtils.EncryptBase64((RSACryptoServiceProvider)SogeiCertificate.PublicKey.Key, codiceAss.InnerText);
            return ricetta.InnerXml;
        }

        /// <summary>
        /// Il documento di cancellazione MW ha già i codici che servono alla richiesta di annullamento
        /// </summary>
        protected override string GetXmlExternalCancellation(string xmlMwCancellation, out string notifyMessage, out string internalMessage)
        {
            notifyMessage = string.Empty;
            internalMessage = string.Empty;
            return xmlMwCancellation;
        }

        protected override ServerResponseStatusType SendDematPrescription(string xmlExternalPrescription, out string xmlInternalResponse, out string notifyMessage, out string internalMessage)
        {
            var ricetta = new XmlDocument();
            ricetta.LoadXml(xmlExternalPrescription);
            // Only string properties of the request whose names match a child of the root are
            // filled; other children are ignored.
            var request = Fill(new InvioPrescrittoRichiesta(), ricetta.DocumentElement);
            // The PIN is sent encrypted with the same certificate, or as null when no PIN is
            // configured.
            request.pinCode = EncryptedPin();
            // Each child element of the prescription list becomes one DettaglioPrescrizione, in
            // document order.
            request.ElencoDettagliPrescrizioni = ricetta.SelectNodes(ReminderRootElement() + ReminderPrescriptionElement() + "/*").Cast<XmlNode>()
                .Select(item => Fill(new DettaglioPrescrizione(), item)).ToArray();

            object answer;
            bool nonSsn = find_nonSsn();
            try
            {
                if (nonSsn)
                {
                    var service = Service(new DemInvioPrescrittoRicettaBiancaService(), readOnlyMetadata.OPZIONE_MEF_urltest_invio_demat_non_ssn, ConfigurationsProvider.InvioPrescrittoRicettaBiancaMEF);
                    // A timeout is applied only on the non-SSN call, and only for a positive whole
                    // number of seconds; for example, "30" gives 30000 ms. Anything else leaves
                    // the proxy's default.
                    if (int.TryParse(readOnlyMetadata.OPZIONE_demat_nonssn_timeout, out int seconds) && seconds > 0)
                        service.Timeout = seconds * 1000;
                    // The request is logged before the call, so it is recorded even when the call
                    // throws.
                    LogRequest(request.Serialize(), "invioPrescrittoRicettaBianca");
                    answer = service.invioPrescrittoRicettaBianca(request);
                }
                else
                {
                    var service = Service(new DemInvioPrescrittoService(), readOnlyMetadata.OPZIONE_MEF_urltest_invio_demat, ConfigurationsProvider.InvioPrescrittoMEF);
                    LogRequest(request.Serialize(), "invioPrescritto");
                    answer = service.invioPrescritto(request);
                }
            }
            catch (Exception ex)
            {
                xmlInternalResponse = string.Empty;
                // Failure either returns a status or throws DematException for refused
                // credentials, so a credential problem leaves this method by exception.
                return Failure(ex, out notifyMessage, out internalMessage);
            }
            // Both receipt types are turned back into XML, so ProcessPrescriptionResponse reads
            // either one with the same root-relative paths.
            string xmlServerResponse = answer.Serialize();
            LogResponse(xmlServerResponse, nonSsn ? "invioPrescrittoRicettaBianca" : "invioPrescritto");
            return ProcessPrescriptionResponse(xmlServerResponse, out xmlInternalResponse, out notifyMessage, out internalMessage);
        }

        protected override ServerResponseStatusType SendDematCancellation(string xmlExternalCancellation, GenesisType genesisType, out string xmlInternalResponse, out string notifyMessage, out string internalMessage)
        {
            // Only the exact text "false" selects the non-SSN service. A missing concesso_ssn node
            // gives "" and goes to the SSN service.
            bool nonSsn = "false".Equals(MilleUtils.GetValue(Document(xmlExternalCancellation), "//Elenco_impegnative/IMPEGNATIVA/concesso_ssn"));
            object answer;
            try
            {
                if (nonSsn)
                {
                    var request = GetMefDematNonSsnCancellationRequest(xmlExternalCancellation, credenzialiPerDemat?.Pincode, SogeiCertificate);
                    LogRequest(request.Serialize(), "annullaPrescrittoRicettaBianca");
                    answer = Service(new AnnullaDematNonSsnServiceReference.DemAnnullaPrescrittoRicettaBiancaService(), readOnlyMetadata.OPZIONE_MEF_urltest_annulla_demat_non_ssn, ConfigurationsProvider.AnnullaPrescrittoRicettaBiancaMEF)
                        .annullaPrescrittoRicettaBianca(request);
                }
                else
                {
                    var request = GetMefDematCancellationRequest(xmlExternalCancellation, credenzialiPerDemat?.Pincode, SogeiCertificate);
                    LogRequest(request.Serialize(), "annullaPrescritto");
                    answer = Service(new AnnullaDematServiceReference.DemAnnullaPrescrittoService(), readOnlyMetadata.OPZIONE_MEF_urltest_annulla_demat, ConfigurationsProvider.AnnullaPrescrittoMEF)
                        .annullaPrescritto(request);
                }
            }
            catch (Exception ex)
            {
                xmlInternalResponse = string.Empty;
                return Failure(ex, out notifyMessage, out internalMessage);
            }
            string xmlServerResponse = answer.Serialize();
            LogResponse(xmlServerResponse, nonSsn ? "annullaPrescrittoRicettaBianca" : "annullaPrescritto");
            return ProcessCancellationResponse(xmlServerResponse, out xmlInternalResponse, out notifyMessage, out internalMessage);
        }

        /// <summary>
        /// Ricevuta di invio > parametri (Nre, AuthenticationCode, Nrbe, PinNrbe, DoctorSurname, DoctorName) ed esito
        /// </summary>
        protected override ServerResponseStatusType ProcessPrescriptionResponse(string xmlServerResponse, out string xmlInternalResponse, out string notifyMessage, out string internalMessage)
        {
            var answer = Document(xmlServerResponse);
            var parameters = new Dictionary<string, string>
            {
                { "Nre", MilleUtils.GetValue(answer, "/*/nre") },
                { "AuthenticationCode", MilleUtils.GetValue(answer, "/*/codAutenticazione") },
                { "Nrbe", MilleUtils.GetValue(answer, "/*/nrbe") },
                { "PinNrbe", MilleUtils.GetValue(answer, "/*/pinNrbe") },
                { "DoctorSurname", firmatarioRicetta?.Cognome },
                { "DoctorName", firmatarioRicetta?.Nome },
            };
            xmlInternalResponse = parameters.EncodeToParamsXml();
            return Outcome(answer, "/*/codEsitoInserimento", out notifyMessage, out internalMessage);
        }

        protected override ServerResponseStatusType ProcessCancellationResponse(string xmlServerResponse, out string xmlInternalResponse, out string notifyMessage, out string internalMessage)
        {
            var answer = Document(xmlServerResponse);
            // Both codes are returned whichever service answered; the one not used is "".
            xmlInternalResponse = new Dictionary<string, string> { { "Nre", MilleUtils.GetValue(answer, "/*/nre") }, { "Nrbe", MilleUtils.GetValue(answer, "/*/nrbe") } }.EncodeToParamsXml();
            return Outcome(answer, "/*/codEsitoAnnullamento", out notifyMessage, out internalMessage);
        }

        /// <summary>
        /// Esito 0000 fatto, 0001 fatto con avvisi, altro rifiutato; il messaggio è l'elenco degli errori
        /// </summary>
        private static ServerResponseStatusType Outcome(XmlDocument answer, string esitoPath, out string notifyMessage, out string internalMessage)
        {
            // A missing result code gives "", which falls through to REJECTED.
            string esito = MilleUtils.GetValue(answer, esitoPath);
            // Each error becomes one line of the form "code text". For example, result "0001" with
            // two errors gives DONE_WARNING and a two-line notifyMessage.
            notifyMessage = string.Join(Environment.NewLine, answer.SelectNodes("/*/elencoErrori/Errore").Cast<XmlNode>()
                .Select(error => error["codEsito"]?.InnerText + " " + error["esito"]?.InnerText));
            internalMessage = "esito " + esito + (notifyMessage.Length > 0 ? ": " + notifyMessage : string.Empty);
            return esito == ESITO_OK ? ServerResponseStatusType.DONE : esito == ESITO_OK_CON_AVVISI ? ServerResponseStatusType.DONE_WARNING : ServerResponseStatusType.REJECTED;
        }

        /// <summary>
        /// Errore di chiamata: timeout, server non raggiungibile, o credenziali rifiutate (DematException)
        /// </summary>
        private static ServerResponseStatusType Failure(Exception ex, out string notifyMessage, out string internalMessage)
        {
            internalMessage = ex.Message;
            // The MefErrorMessage texts are searched for in the lower-cased message.
            string text = ex.Message.ToLower();
            // && binds tighter than ||, so either a WebException timeout or the unreachable-server
            // text leads to TIMEOUT_ERROR. This is checked before any credential check.
            if (ex is WebException web && web.Status == WebExceptionStatus.Timeout || text.Contains(MefErrorMessage.MSG_COMM_NON_RAGG))
            {
                notifyMessage = DematMefMessage.MSG_SERV_NON_RAGG_TIMEOUT;
                return ServerResponseStatusType.TIMEOUT_ERROR;
            }
            // The first matching text wins, in the order written: expired password, disabled user,
            // two-way error, then the invalid-credential variants.
            string refused =
                text.Contains(MefErrorMessage.MSG_COMM_PASSW_EXPIRED) ? DematMefMessage.MSG_SERV_PASSW_EXPIRED :
                text.Contains(MefErrorMessage.MSG_COMM_USER_DISABLED) ? DematMefMessage.MSG_SERV_USER_DISABLED :
                text.Contains(MefErrorMessage.MSG_COMM_TWO_WAY_ERROR) ? DematMefMessage.MSG_SERV_AUTHENTICATION_ERROR :
                text.Contains(MefErrorMessage.MSG_COMM_AUTHENTICATION_ERROR) || text.Contains(MefErrorMessage.MSG_COMM_CRED_NOT_VALID)
                    || text.Contains(MefErrorMessage.MSG_COMM_CRED_NOT_VALID_1) || text.Contains(MefErrorMessage.MSG_COMM_CF_CRED_NOT_VALID) ? DematMefMessage.MSG_SERV_CRED_NOT_VALID : null;
            if (refused != null)
                throw new DematException(refused + " (" + ex.Message + ")", refused);
            // A SOAP fault that is not a credential error counts as a rejection and shows the
            // fault text to the user. Any other exception is reported as server unreachable.
            if (ex is SoapException)
            {
                notifyMessage = ex.Message;
                return ServerResponseStatusType.REJECTED;
            }
            notifyMessage = DematMefMessage.MSG_SERV_NON_RAGG;
            return ServerResponseStatusType.QI40_SERVER_OUT;
        }

        private TService Service<TService>(TService service, string testUrl, string defaultUrl) where TService : BasicAuthSoapHttpClientProtocol
        {
            // A non-empty test URL overrides the default address. Null credentials leave Username
            // null, and BasicAuthSoapHttpClientProtocol then sends no Authorization header.
            service.Url = string.IsNullOrEmpty(testUrl) ? defaultUrl : testUrl;
            service.Username = credenzialiPerDemat?.Username;
            service.Password = credenzialiPerDemat?.Password;
            return service;
        }

        private string EncryptedPin() =>
            string.IsNullOrEmpty(credenzialiPerDemat?.Pincode) ? null : MilleUtils.EncryptBase64((RSACryptoServiceProvider)SogeiCertificate.PublicKey.Key, credenzialiPerDemat.Pincode);

        private static XmlDocument Document(string xml)
        {
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);
            return xmlDocument;
        }

        /// <summary>
        /// Valorizza le proprietà stringa dell'oggetto con i figli del nodo dello stesso nome (maiuscole e minuscole indifferenti)
        /// </summary>
        private static T Fill<T>(T target, XmlNode source)
        {
            // Property names are compared case-insensitively, and the first matching child wins.
            // Properties with no matching child keep their current value.
            foreach (PropertyInfo property in typeof(T).GetProperties().Where(p => p.PropertyType == typeof(string)))
            {
                var child = source.ChildNodes.Cast<XmlNode>().FirstOrDefault(node => string.Equals(node.Name, property.Name, StringComparison.OrdinalIgnoreCase));
                if (child != null)
                    property.SetValue(target, child.InnerText);
            }
            return target;
        }
    }
}
