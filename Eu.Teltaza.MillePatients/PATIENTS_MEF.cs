/*
 * Fetches a practitioner's patient list and exemption list from two MEF SOAP services and maps the
 * records onto the shared PatientFull and ExemptionOnPatient beans. Each public list method calls
 * one private fetcher. The fetcher sets the process-wide ServicePointManager TLS settings, builds
 * a proxy, chooses certificate or username/password authentication, logs the request and response,
 * and turns every failure into a MefException. GetPatientIdList and GetPatient are built on
 * GetPatientList, so each of them makes a new service call and keeps no cache. The obsolete
 * overloads forward to the current signatures with timeout 0 and no SAML token.
 */
using Eu.Teltaza.MillePatients.ElencoAssistitiServiceReference;
using Eu.Teltaza.MilleCommons.Beans.Beans;
using Eu.Teltaza.MilleCommons.FhirManager;
using Eu.Teltaza.MilleCommons.Utility;
using Hl7.Fhir.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Eu.Teltaza.MillePatients
{
    /// <summary>
    /// PatientsHandler implementation whose patient and exemption data come from the MEF services;
    /// apart from the global ServicePointManager settings, it keeps no state between calls.
    /// </summary>
    public class PATIENTS_MEF : PatientsHandler
    {



        /// <summary>
        /// Obsolete with error=false, so callers only get a compiler warning; the call still works.
        /// </summary>
        [Obsolete("metodo mantenuto per retrocompatibilità, utilizzare la nuova firma di GetPatientList", false)]
        override public List<MilleCommons.Beans.PatientFull> GetPatientList(
            MilleCommons.Beans.IPractitioner titolare,
            MilleCommons.Beans.ICredentials cred,
            X509Certificate2 authCert,
            string forcedEndpoint,
            string forcedResponseForDebug = ""
            )
        {
            // Forwards with timeout 0, which leaves the proxy's own default timeout in place, and
            // a null SAML token.
            return GetPatientList(titolare, cred, authCert, 0, forcedEndpoint, forcedResponseForDebug, null );
        }

        override public List<MilleCommons.Beans.PatientFull> GetPatientList(
            MilleCommons.Beans.IPractitioner titolare,
            MilleCommons.Beans.ICredentials cred,
            X509Certificate2 authCert,
            int timeout = 0,
            string forcedEndpoint = "",
            string forcedResponseForDebug = "",
            string tokenSAML = null
            )
        {
            // Stays null if the service returns no record array, so callers must handle a null
            // list as well as an empty one.
            List<MilleCommons.Beans.PatientFull> result = null;
            try
            {
                // Region and ASL come from the practitioner, so titolare must be non-null. cred
                // must also be non-null even when a certificate is given, because the pincode is
                // always encrypted from it.
                ElencoAssistitiDTO elenco = GetElencoAssistiti(cred, authCert, titolare.CodiceRegione, titolare.CodiceAsl, timeout, forcedEndpoint,  forcedResponseForDebug);

                // When arrayRecordAssistitiOut is null, the null-conditional makes the whole
                // expression null rather than an empty list. String fields are TrimEnd'ed because
                // the service may pad them with trailing spaces, and ?.TrimEnd keeps null fields
                // null.
                result = elenco.arrayRecordAssistitiOut?.Select(assistitoMEF => new MilleCommons.Beans.PatientFull
                {
                    CodiceFiscale = assistitoMEF.codFiscAss?.TrimEnd(),
                    Cognome = assistitoMEF.cognome?.TrimEnd(),
                    Nome = assistitoMEF.nome?.TrimEnd(),

                    AslAssistenza = new MilleCommons.Beans.Asl
                    {
                        Codice = assistitoMEF.codAsl?.TrimEnd(),
                        CodiceRegione = assistitoMEF.codReg?.TrimEnd()
                    },

                    AslAppartenenza = new MilleCommons.Beans.Asl
                    {
                        Codice = assistitoMEF.codAslResASL?.TrimEnd(),
                        CodiceRegione = assistitoMEF.codRegResASL?.TrimEnd()
                    },

                    DataSceltaMMG = ToDateOrNull(assistitoMEF.dataInizioAssistenza),
                    DataRevocaMMG = ToDateOrNull(assistitoMEF.dataFineAssistenza),
                    DataFineAssistenzaSSN = ToDateOrNull(assistitoMEF.dataFineAssistenzaSSN)

                }).ToList();

            }
            catch (Exception exc)
            {
                // GetElencoAssistiti has already logged and wrapped the error, so it is logged a
                // second time here. A bare throw keeps the MefException and its stack unchanged
                // for the caller.
                base.LogError(exc.Message, exc);

                throw;
            }

            // Either the mapped list or null; it is never reached after a failure.
            return result;
        }


        /// <summary>
        /// Obsolete with error=false; it behaves the same as the current signature with timeout 0.
        /// </summary>
        [Obsolete("metodo mantenuto per retrocompatibilità, utilizzare la nuova firma di GetExemptionList", false)]
        override public List<MilleCommons.Beans.ExemptionOnPatient> GetExemptionList(
            MilleCommons.Beans.IPractitioner titolare,
            MilleCommons.Beans.ICredentials cred,
            X509Certificate2 authCert,
            string forcedEndpoint,
            string forcedResponseForDebug = "")
        {
            // Forwards with the default timeout and no SAML token.
            return GetExemptionList(titolare, cred, authCert, 0, forcedEndpoint, forcedResponseForDebug, null);
        }

        override public List<MilleCommons.Beans.ExemptionOnPatient> GetExemptionList(MilleCommons.Beans.IPractitioner titolare,
            MilleCommons.Beans.ICredentials cred,
            X509Certificate2 authCert,
            int timeout = 0,
            string forcedEndpoint = "",
            string forcedResponseForDebug = "",
            string tokenSAML = null)
        {
            // Stays null if the DTO or its assistitiEsenti array is null.
            List<MilleCommons.Beans.ExemptionOnPatient> result = null;
            try
            {
                // The exemption fetcher returns only on the OK code and throws in every other
                // case, including "not found". An empty exemption list therefore reaches the
                // caller as a MefException, not as an empty list.
                ElencoEsentiRedditoServiceReference.ListaEsentiRedditoDTO elenco =
                    GetElencoEsentiReddito(cred,
                        authCert,
                        titolare.CodiceRegione,
                        titolare.CodiceAsl,
                        timeout,
                        forcedEndpoint,
                        forcedResponseForDebug);


                // Each exemption record becomes one ExemptionOnPatient, so a patient with several
                // exemptions appears several times. Dates are copied as they are, with no
                // year-9999 conversion. The ASL/region fields go only into AslAppartenenza.
                result = elenco?.assistitiEsenti?.Select(esenzioneMEF => new MilleCommons.Beans.ExemptionOnPatient

                {
                    Codice_nazionale_esenzione = esenzioneMEF.codiceEsenzione?.TrimEnd(),
                    Data_inizio_esenzione = esenzioneMEF.dataDa,
                    Data_scadenza_esenzione = esenzioneMEF.dataA,
                    Patient = new MilleCommons.Beans.Patient
                    {
                        CodiceFiscale = esenzioneMEF.codiceFiscaleAss?.TrimEnd(),
                        Cognome = esenzioneMEF.cognome?.TrimEnd(),
                        Nome = esenzioneMEF.nome?.TrimEnd(),


                        AslAppartenenza = new MilleCommons.Beans.Asl
                        {
                            Codice = esenzioneMEF.codiceAsl?.TrimEnd(),
                            CodiceRegione = esenzioneMEF.codiceRegione?.TrimEnd()
                        }
                    }
                }).ToList();


            }
            catch (Exception exc)
            {
                // Second log of an error that the fetcher has already logged; the original
                // exception is rethrown unchanged.
                base.LogError(exc.Message, exc);

                throw;
            }

            // Mapped list, or null when the service sent no array.
            return result;
        }

        /// <summary>
        /// Builds a lookup keyed by codice fiscale, ignoring case, from a fresh GetPatientList
        /// call.
        /// </summary>
        public override Dictionary<string, MilleCommons.Beans.PatientFull> GetPatientIdList(
            MilleCommons.Beans.IPractitioner titolare,
            MilleCommons.Beans.ICredentials cred,
            X509Certificate2 authCert,
            int timeout = 0,
            string forcedEndpoint = "",
            string forcedResponseForDebug = "",
            string tokenSAML = null)
        {
            // A null list becomes empty, and records with an empty or null codice fiscale are
            // dropped. Duplicates that differ only in case collapse into one entry. For example,
            // "ABC1" then "abc1" give one key "ABC1" whose value is the first record. Without the
            // GroupBy, ToDictionary would throw on such duplicates.
            return (GetPatientList(titolare, cred, authCert, timeout, forcedEndpoint, forcedResponseForDebug) ?? new List<MilleCommons.Beans.PatientFull>())
                .Where(p => !string.IsNullOrEmpty(p.CodiceFiscale))
                .GroupBy(p => p.CodiceFiscale, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(p => p.Key, p => p.First(), StringComparer.OrdinalIgnoreCase);
        }
       

        //-----------------
        private ElencoAssistitiDTO GetElencoAssistiti(MilleCommons.Beans.ICredentials cred, X509Certificate2 authCert, string codiceRegione, string codiceAsl, int timeout = 0, string forcedEndpoint = "", string forcedResponseForDebug = "")
        {
            //inizializzo il DTO in input
            ElencoAssistitiDTO elencoAssistitiIn = new ElencoAssistitiDTO();
           
           

            #region CIFRATURA CREDENZIALI
            // The service's public certificate is read from an embedded resource. The cast needs
            // that certificate's public key to be RSA, or it throws InvalidCastException.
            X509Certificate2 certificate = new X509Certificate2(MillePatients.Properties.Resources.SanitelCF);
            // The key can only encrypt; it is used solely for the pincode.
            var rsaKey = (System.Security.Cryptography.RSACryptoServiceProvider)certificate.PublicKey.Key;

            // The pincode is sent RSA-encrypted and Base64-encoded, not in clear text.
            elencoAssistitiIn.pinCodeIn = MilleCommons.Utility.MilleUtils.EncryptBase64(rsaKey, cred.Pincode);
            #endregion

            //passo i parametri dell'ASL
            elencoAssistitiIn.codRegMedIn = codiceRegione;
            // These identify the practitioner's region and ASL for the service; no other search
            // parameters are set.
            elencoAssistitiIn.codAslMedIn = codiceAsl;

            //accetto solo un certificato del server valido
            System.Net.ServicePointManager.ServerCertificateValidationCallback = (sender, serverCertificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
            //abilito Protocolli TLS1.x
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;


            // ServicePointManager settings are static and affect every HTTP connection in the
            // process. Setting them just before the proxy is created ensures they apply to this
            // call.
            ElencoAssistitiServiceReference.ElencoAssistitiService es = new ElencoAssistitiServiceReference.ElencoAssistitiService();
            // An empty forcedEndpoint falls back to the configured MEF URL, so tests can point at
            // another host.
            if (string.IsNullOrEmpty(forcedEndpoint)) forcedEndpoint = ConfigurationsProvider.ElencoAssistitiMEF;
            es.Url = forcedEndpoint;
            // 0 means "not given", so the proxy's own default timeout stays in effect.
            if (timeout != 0) es.Timeout = timeout;
        
            // A client certificate takes priority. Username/password are used only when no
            // certificate is supplied, and in that case cred must carry both.
            if (authCert != null) //autenticazione mediante certificato
            {
                es.ClientCertificates.Add(authCert);
            }
            else //autenticazione via userID - password
            {
                // Credentials covers HTTP-level authentication, while Username and Password are
                // also set on the proxy itself.
                es.Credentials = new System.Net.NetworkCredential(cred.Username, cred.Password);
                es.Username = cred.Username;
                es.Password = cred.Password;
            }

            // Assigned either from the live call or from the debug string; both paths go through
            // the same logging and error checks.
            ElencoAssistitiDTO result = null;
            try
            {   
                
                // The serialized request includes the encrypted pincode.
                base.LogRequest(elencoAssistitiIn.Serialize(), ConfigurationsProvider.ElencoAssistitiMEF, es.UseDefaultCredentials.ToString());

                if (string.IsNullOrEmpty(forcedResponseForDebug))
                {
                    // Live SOAP call; transport and SOAP faults surface as exceptions and are
                    // handled in the catch below.
                    result = es.visualizzaElencoAssistiti(elencoAssistitiIn);
                }
                else
                {//sovrascrivo la response con un string definito esternamente (utile per test offline)
                    // When forcedResponseForDebug is non-empty, the XML string is deserialized
                    // instead and no network call is made, although the proxy has already been
                    // configured.
                    result = forcedResponseForDebug.Deserialize<ElencoAssistitiDTO>();
                }


                // result is dereferenced here and in the check below without a null test.
                base.LogResponse(result.Serialize(), ConfigurationsProvider.ElencoAssistitiMEF, es.UseDefaultCredentials.ToString());

                // CASI D'ERRORE DEL SERVIZIO
                if (result.listaMessaggi != null && result.listaMessaggi.Length > 0 && result.listaMessaggi[0].codiceMessaggio != MilleCommons.Beans.Beans.GenericExtensionMethods.KO_KEY )
                {
                    // Only the first message is inspected: a non-empty listaMessaggi whose first
                    // code differs from KO_KEY is treated as a service error.
                    base.LogError("MEF ha restituito un errore:" + System.Environment.NewLine + "CodiceMessaggio:" + result.listaMessaggi[0].codiceMessaggio + System.Environment.NewLine 
                        + "Descrizione:" + result.listaMessaggi[0].descrizioneMessaggio);

                    // This exception is caught by the catch block of this same method, so the
                    // caller receives it as a MefException built from this message.
                    throw new Exception(result.listaMessaggi[0].descrizioneMessaggio + " (" + result.listaMessaggi[0].codiceMessaggio +")");
                }

                // Reached only when there are no messages or the first code equals KO_KEY.
                return result;
            }
            catch (Exception exc)
            {//CASI D'ERRORE DI CONNESSIONE
                // Handles both connection failures and the service error thrown above.
                base.LogError(exc.Message, exc);

                if (exc.Message != null)
                {
                    // The message is lower-cased before each Contains, so a constant can only
                    // match if it is lowercase. Checks run in order and the first match wins. For
                    // example, a message containing both the authentication text and the timeout
                    // text maps to the authentication case.
                    if (exc.Message.ToLower().Contains(MefErrorMessage.MSG_COMM_AUTHENTICATION_ERROR))
                    {
                        // This pattern maps to MefErrorType.Unknown, while the two-way case below
                        // maps to AuthenticationError with the same text.
                        throw new MefException(MefErrorType.Unknown, MefErrorMessage.MSG_SERV_AUTHENTICATION_ERROR);
                    }
                    else if (exc.Message.ToLower().Contains(MefErrorMessage.MSG_COMM_PASSW_EXPIRED))
                    {
                        throw new MefException(MefErrorType.PasswordExpired, MefErrorMessage.MSG_SERV_PASSW_EXPIRED);
                    }
                    else if (exc.Message.ToLower().Contains(MefErrorMessage.MSG_COMM_CRED_NOT_VALID))
                    {
                        throw new MefException(MefErrorType.AuthenticationError, MefErrorMessage.MSG_SERV_CRED_NOT_VALID);
                    }
                    else if (exc.Message.ToLower().Contains(MefErrorMessage.MSG_COMM_CRED_NOT_VALID_1))
                    {
                        // Two different communication messages give the same AuthenticationError
                        // result.
                        throw new MefException(MefErrorType.AuthenticationError, MefErrorMessage.MSG_SERV_CRED_NOT_VALID);
                    }
                    else if (exc.Message.ToLower().Contains(MefErrorMessage.MSG_COMM_USER_DISABLED))
                    {
                        throw new MefException(MefErrorType.UserDisabled, MefErrorMessage.MSG_SERV_USER_DISABLED);
                    }
                    else if (exc.Message.ToLower().Contains(MefErrorMessage.MSG_COMM_CF_CRED_NOT_VALID))
                    {
                        throw new MefException(MefErrorType.AuthenticationError, MefErrorMessage.MSG_SERV_CRED_NOT_VALID);
                    }
                    else if (exc.Message.ToLower().Contains(MefErrorMessage.MSG_COMM_TWO_WAY_ERROR))
                    {
                        throw new MefException(MefErrorType.AuthenticationError, MefErrorMessage.MSG_SERV_AUTHENTICATION_ERROR);
                    }
                    else if (exc.Message.ToLower().Contains(MefErrorMessage.MSG_COMM_NON_RAGG))
                    {
                        // An unreachable service or a timeout is reported as MefErrorType.Timeout.
                        throw new MefException(MefErrorType.Timeout, MefErrorMessage.MSG_SERV_NON_RAGG_TIMEOUT);
                    }
                    else
                    {
                        // No pattern matched, so the original message is passed through with type
                        // Unknown.
                        throw new MefException(MefErrorType.Unknown, exc.Message);
                    }
                }
                else
                {
                    // Falls back to the full exception text when there is no message.
                    throw new MefException(MefErrorType.Unknown, exc.ToString());
                }
            }
        }


        /// <summary>
        /// Same structure as GetElencoAssistiti: global TLS setup, proxy, authentication, logging,
        /// then error mapping. The differences are that there is no request DTO and no encrypted
        /// pincode, and that both OK and "not found" codes are checked.
        /// </summary>
        private MillePatients.ElencoEsentiRedditoServiceReference.ListaEsentiRedditoDTO
            GetElencoEsentiReddito(MilleCommons.Beans.ICredentials cred,
                X509Certificate2 authCert,
                string codiceRegione, string codiceAsl,
                int timeout = 0, string forcedEndpoint = "", string forcedResponseForDebug = "")
        {
            //accetto solo un certificato del server valido
            System.Net.ServicePointManager.ServerCertificateValidationCallback = (sender, serverCertificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;

            // Like the patient fetcher, this overwrites the process-wide protocol and validation
            // settings on every call.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;


            // New proxy per call; nothing is reused between requests.
            ElencoEsentiRedditoServiceReference.ListaEsentiRedditoService es = new ElencoEsentiRedditoServiceReference.ListaEsentiRedditoService();
            // An empty forcedEndpoint falls back to the configured exemption service URL.
            if (string.IsNullOrEmpty(forcedEndpoint)) forcedEndpoint = ConfigurationsProvider.ElencoEsentiRedditoMEF;
            es.Url = forcedEndpoint;
            // 0 keeps the proxy's own default timeout.
            if (timeout != 0) es.Timeout = timeout;


            // With a certificate, cred is never dereferenced here, so it may be null on that path.
            if (authCert != null) //autenticazione mediante certificato
            {
                es.ClientCertificates.Add(authCert);
            }
            else //autenticazione via userID - password
            {
                es.Credentials = new System.Net.NetworkCredential(cred.Username, cred.Password);
                es.Username = cred.Username;
                es.Password = cred.Password;
            }

            // Assigned from the live call or from the debug XML, and checked the same way in both
            // cases.
            ElencoEsentiRedditoServiceReference.ListaEsentiRedditoDTO result = null;
            try
            {
                
                //required only to print in dbug info
                string requestDUMP = "";
                // The proxy itself is serialized only to log it; any failure is swallowed so that
                // logging never blocks the call, leaving an empty dump.
                try
                {
                    requestDUMP = es.Serialize(true);
                }
                catch (Exception) { }

                // Logged with an empty third argument, since there is no UseDefaultCredentials
                // value to report.
                base.LogRequest(requestDUMP, ConfigurationsProvider.ElencoEsentiRedditoMEF, "");

                if (string.IsNullOrEmpty(forcedResponseForDebug))
                {
                    // The operation takes no arguments; the caller is identified only through the
                    // certificate or the credentials.
                    result = es.listaEsentiPerReddito();
                }
                else
                {//sovrascrivo la response con un string definito esternamente (utile per test offline)
                    // Offline path: the service response is replaced by the deserialized debug
                    // XML.
                    result = forcedResponseForDebug.Deserialize<ElencoEsentiRedditoServiceReference.ListaEsentiRedditoDTO>();
                }


                // result is used without a null test, both here and in the code checks below.
                base.LogResponse(result.Serialize(), ConfigurationsProvider.ElencoEsentiRedditoMEF, "");

                // CASI D'ERRORE DEL SERVIZIO
                if (!MilleCommons.Beans.Beans.GenericExtensionMethods.OK_KEY.Equals(result.codiceErrore) && !MilleCommons.Beans.Beans.GenericExtensionMethods.MEF_EXEMPTION_NOT_FOUND_KEY.Equals(result.codiceErrore))
                {
                    // Any code other than OK or not-found is logged and raised as an error with
                    // its description.
                    base.LogError("MEF ha restituito un errore:" + System.Environment.NewLine + "CodiceMessaggio:" + result.codiceErrore + System.Environment.NewLine + "Descrizione:" + result.descrizioneErrore);

                    throw new Exception(result.descrizioneErrore+ "(" + result.codiceErrore + ")");

                }


                // The not-found code is also thrown, with a different message text. So the only
                // path that returns normally is codiceErrore equal to OK_KEY.
                if (MilleCommons.Beans.Beans.GenericExtensionMethods.MEF_EXEMPTION_NOT_FOUND_KEY.Equals(result.codiceErrore))                 
                    throw new Exception("MEF ha restituito un errore:" + " CodiceMessaggio: " + result.codiceErrore + "; Descrizione: " + result.descrizioneErrore);
                    
                // Reached only when codiceErrore equals OK_KEY.
                return result;
            }
            catch (Exception exc)
            {//CASI D'ERRORE DI CONNESSIONE
                // Service errors thrown above end up here as well and are wrapped like connection
                // failures.
                base.LogError(exc.Message, exc);

                if (exc.Message != null)
                {
                    // The same ordered, lowercase substring mapping as in GetElencoAssistiti; the
                    // first matching pattern decides the MefErrorType.
                    if (exc.Message.ToLower().Contains(MefErrorMessage.MSG_COMM_AUTHENTICATION_ERROR))
                    {
                        throw new MefException(MefErrorType.Unknown, MefErrorMessage.MSG_SERV_AUTHENTICATION_ERROR);
                    }
                    else if (exc.Message.ToLower().Contains(MefErrorMessage.MSG_COMM_PASSW_EXPIRED))
                    {
                        throw new MefException(MefErrorType.PasswordExpired, MefErrorMessage.MSG_SERV_PASSW_EXPIRED);
                    }
                    else if (exc.Message.ToLower().Contains(MefErrorMessage.MSG_COMM_CRED_NOT_VALID))
                    {
                        throw new MefException(MefErrorType.AuthenticationError, MefErrorMessage.MSG_SERV_CRED_NOT_VALID);
                    }
                    else if (exc.Message.ToLower().Contains(MefErrorMessage.MSG_COMM_CRED_NOT_VALID_1))
                    {
                        throw new MefException(MefErrorType.AuthenticationError, MefErrorMessage.MSG_SERV_CRED_NOT_VALID);
                    }
                    else if (exc.Message.ToLower().Contains(MefErrorMessage.MSG_COMM_USER_DISABLED))
                    {
                        throw new MefException(MefErrorType.UserDisabled, MefErrorMessage.MSG_SERV_USER_DISABLED);
                    }
                    else if (exc.Message.ToLower().Contains(MefErrorMessage.MSG_COMM_CF_CRED_NOT_VALID))
                    {
                        throw new MefException(MefErrorType.AuthenticationError, MefErrorMessage.MSG_SERV_CRED_NOT_VALID);
                    }
                    else if (exc.Message.ToLower().Contains(MefErrorMessage.MSG_COMM_TWO_WAY_ERROR))
                    {
                        throw new MefException(MefErrorType.AuthenticationError, MefErrorMessage.MSG_SERV_AUTHENTICATION_ERROR);
                    }
                    else if (exc.Message.ToLower().Contains(MefErrorMessage.MSG_COMM_NON_RAGG))
                    {
                        throw new MefException(MefErrorType.Timeout, MefErrorMessage.MSG_SERV_NON_RAGG_TIMEOUT);
                    }
                    else
                    {
                        // Unmatched messages, including the not-found message built above unless
                        // it contains a pattern, become MefErrorType.Unknown with the original
                        // text.
                        throw new MefException(MefErrorType.Unknown, exc.Message);
                    }
                }
                else
                {
                    // Fallback to the full exception text when there is no message.
                    throw new MefException(MefErrorType.Unknown, exc.ToString());
                }
            }
        }

        /// <summary>
        /// Il paziente, per codice fiscale, dall'elenco MEF degli assistiti del medico; null se non è tra i suoi assistiti
        /// </summary>
        public override MilleCommons.Beans.PatientFull GetPatient(string patientId,
            MilleCommons.Beans.IPractitioner referringPractitioner,
            MilleCommons.Beans.ICredentials cred,
            X509Certificate2 authCert,
            int timeout = 0,
            string forcedEndpoint = "",
            string forcedResponseForDebug = "",
            string tokenSAML = null)
        {
            // Downloads the whole list and searches it linearly, comparing codice fiscale without
            // regard to case. It returns null if the list is null or nothing matches, and the
            // first match if the codice fiscale appears more than once.
            return GetPatientList(referringPractitioner, cred, authCert, timeout, forcedEndpoint, forcedResponseForDebug, tokenSAML)
                ?.FirstOrDefault(p => string.Equals(p.CodiceFiscale, patientId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Parses a service date string and treats any date in year 9999 as no date.
        /// </summary>
        private static DateTime? ToDateOrNull(string value)
        {
            // StringToDate is an extension method; a value it cannot parse gives no date here.
            DateTime? date = value.StringToDate();
            // For example, a value that parses to 31 Dec 9999 returns null, while one that parses
            // to 15 Mar 2021 is returned unchanged.
            if (date.HasValue && date.Value.Year == 9999)
                return null;
            return date;
        }

    }
}
