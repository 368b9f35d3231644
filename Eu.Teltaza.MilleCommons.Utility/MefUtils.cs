/*
 * Calls two SOAP authentication services and turns each reply into a success flag plus error and
 * notice texts. Each service has its own chain. The public Invoke method sets the allowed TLS
 * versions and reads an RSA public key from a certificate stored in the resources. It then builds
 * a client with GetClient and a request with GetRequest, which carries the PIN encrypted with that
 * key. It calls create and hands the reply to ProcessResponse. Both chains change process-wide
 * settings, ServicePointManager.SecurityProtocol and WebRequest.DefaultWebProxy, and read the
 * request and response XML for logging from static properties of TraceExtension.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Eu.Teltaza.MilleCommons.Beans;
using Auth2F_AuthenticationServiceWebReference = Eu.Teltaza.MilleCommons.Utility.AuthenticationServiceWebReference;
using Auth2F_ForAllServices_ServiceWebReference = Eu.Teltaza.MilleCommons.Utility.Auth2f_forAllServices_WebReference;

namespace Eu.Teltaza.MilleCommons.Utility
{
    public static class MefUtils
    {
        /// <summary>
        /// Loads a new certificate from the same resource bytes that both Invoke methods use for
        /// PIN encryption.
        /// </summary>
        public static X509Certificate2 GetCryptoCertificate()
        {
            return new X509Certificate2(Resources.Properties.Resources.SanitelCF);
        }

        
        /// <summary>
        /// Returns true only when the reply's codEsito is "0000" or "0001". errorMessage and
        /// comunicationMessage are always assigned: from the exception when the call throws,
        /// otherwise from the reply.
        /// </summary>
        public static bool InvokeServiceAuth2F(
            string intestatarioCodiceFiscale, 
            string intestatarioCodiceRegione,
            string intestatarioCodiceAsl,
            string intestatarioCodiceStrutturaSanitaria,
            Credentials credenzialiPerDemat,
            X509Certificate2 certificatoAutenticazionePerDemat,
            out string errorMessage, 
            out string comunicationMessage,
            string forcedEndpoint = "", 
            int timeout = 8000,
            DelegateLogHelper logHelper = null
        )
        {
            // This setting applies to every later connection in the process, not only to this
            // client.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

            var cert = new X509Certificate2(Resources.Properties.Resources.SanitelCF);
            // The cast requires the certificate's public key to be an RSACryptoServiceProvider;
            // any other key type throws here, before any request is sent.
            var provider = (System.Security.Cryptography.RSACryptoServiceProvider)cert.PublicKey.Key;

            // credenzialiPerDemat must not be null, because GetClient reads its proxy settings and
            // the next call reads its Pincode even when a client certificate is supplied.
            var client = GetClient_Auth2F(
                credenzialiPerDemat,
                certificatoAutenticazionePerDemat,
                forcedEndpoint,
                timeout,
                logHelper
            );
            var req = GetRequest_Auth2F(
                intestatarioCodiceFiscale,
                intestatarioCodiceRegione,
                intestatarioCodiceAsl,
                intestatarioCodiceStrutturaSanitaria,
                provider,
                credenzialiPerDemat.Pincode);


            logHelper?.LogDebug("Chiamata al servizio invioPrescritto...");

            const string xmlFileName = "";
            Auth2F_AuthenticationServiceWebReference.CreateAuthRes resAuth2F = null;
            try
            {
                logHelper?.LogDebug($"request sent at {DateTime.Now:dd/MM/yyyy hh:mm:ss.fff}");
                // GetForcedResponse is tried first, and the service is only called through
                // client.create when it returns null.
                resAuth2F = MilleUtils.GetForcedResponse<Auth2F_AuthenticationServiceWebReference.CreateAuthRes>(xmlFileName) ?? client.create(req);
            }
            catch (Exception ex)
            {
                // Any failure of the call returns false with the exception text as errorMessage,
                // and no reply is processed.
                logHelper?.LogError(ex.Message, ex);

                errorMessage = ex.Message;
                comunicationMessage = string.Empty;

                return false;
            }
            finally
            {
                // The finally block runs on both paths, so the time and the traced XML are logged
                // even after a failure. The XML is whatever TraceExtension last stored in its
                // static properties.
                logHelper?.LogDebug($"response received at {DateTime.Now:dd/MM/yyyy hh:mm:ss.fff}");

                if (TraceExtension.TraceExtension.XmlRequest != null)
                    logHelper?.LogRequest(TraceExtension.TraceExtension.XmlRequest.InnerXml, "InvokeServiceAuth2F");
                if (TraceExtension.TraceExtension.XmlResponse != null)
                    logHelper?.LogResponse(TraceExtension.TraceExtension.XmlResponse.InnerXml, "InvokeServiceAuth2F");
            }
            return ProcessResponse_Auth2F(resAuth2F, out errorMessage, out comunicationMessage);
        }


        /// <summary>
        /// Builds the client for the first service. A blank endpoint falls back to the fixed URL
        /// below. Authentication uses either the given client certificate or the username and
        /// password from the credentials, never both.
        /// </summary>
        private static Auth2F_AuthenticationServiceWebReference.authenticationservice GetClient_Auth2F(
            Credentials credenzialiPerDemat,
            X509Certificate2 certificatoAutenticazionePerDemat,
            string endpoint = "",
            int timeout = 8000,
            DelegateLogHelper logHelper = null
        )
        {
            var client = new Auth2F_AuthenticationServiceWebReference.authenticationservice();

            if (string.IsNullOrWhiteSpace(endpoint))
                endpoint = "https://ricettabiancaservice.sanita.finanze.it/sts-a2f-auth-ws/soap/v1/authentication-service";

            logHelper?.LogDebug("url invio demat: " + endpoint);
            client.Url = endpoint;

            // When a certificate is given, the username and password are not set on the client at
            // all.
            if (certificatoAutenticazionePerDemat != null)
                client.ClientCertificates.Add(certificatoAutenticazionePerDemat);
            else
            {
                // The same username and password are set both as NetworkCredential and on the
                // client's own Username and Password properties.
                var credentials = new System.Net.NetworkCredential(credenzialiPerDemat.Username, credenzialiPerDemat.Password);
                client.Credentials = credentials;

                client.Username = credenzialiPerDemat.Username;
                client.Password = credenzialiPerDemat.Password;
            }

            // A timeout of zero or less becomes 8000: with timeout 0 the client gets 8000, while
            // the log line below still shows 0.
            client.Timeout = timeout > 0 ? timeout : 8000;
            logHelper?.LogDebug("timeout: " + timeout);

            // Clearing the global proxy first stops a proxy set by an earlier call from carrying
            // over when these credentials name none.
            System.Net.WebRequest.DefaultWebProxy = null;

            if (!string.IsNullOrEmpty(credenzialiPerDemat.ProxyServer))
            {
                // The second argument, true, makes requests to local addresses bypass the proxy.
                var webProxy = new System.Net.WebProxy(credenzialiPerDemat.ProxyServer, true);

                // Explicit proxy credentials are used only when both username and password are
                // non-empty; otherwise the proxy uses the current user's default credentials.
                if (!string.IsNullOrEmpty(credenzialiPerDemat.ProxyUsername) && !string.IsNullOrEmpty(credenzialiPerDemat.ProxyPassword))
                    webProxy.Credentials = new System.Net.NetworkCredential(credenzialiPerDemat.ProxyUsername, credenzialiPerDemat.ProxyPassword);
                else
                    webProxy.UseDefaultCredentials = true;

                System.Net.WebRequest.DefaultWebProxy = webProxy;
            }

            return client;
        }


        /// <summary>
        /// The PIN is encrypted through MilleUtils.EncryptBase64 with the certificate's key only
        /// when it contains non-whitespace text; a null, empty or blank PIN is sent as it is.
        /// </summary>
        private static Auth2F_AuthenticationServiceWebReference.CreateAuthReq GetRequest_Auth2F(
            string intestatarioCodiceFiscale,
            string intestatarioCodiceRegione,
            string intestatarioCodiceAsl,
            string intestatarioCodiceStrutturaSanitaria,
            System.Security.Cryptography.RSACryptoServiceProvider provider,
            string pincode
        )
        {
            var c = new Auth2F_AuthenticationServiceWebReference.CreateAuthReq()
            {
                pinCode = !string.IsNullOrWhiteSpace(pincode)
                    ? MilleUtils.EncryptBase64(provider, pincode)
                    : pincode,
                cfUtente = intestatarioCodiceFiscale,
                codRegione = intestatarioCodiceRegione,
                codAslAo = intestatarioCodiceAsl,
                codiceStruttura = intestatarioCodiceStrutturaSanitaria,
                opzioni = null
            };
            return c;
        }


        /// <summary>
        /// Builds two texts from the reply, one entry per line joined with Environment.NewLine:
        /// notices from comunicazioni and errors from errori. The returned flag depends only on the
        /// top-level codEsito, so a reply with codEsito "0001" and listed errors still returns
        /// true.
        /// </summary>
        private static bool ProcessResponse_Auth2F(Auth2F_AuthenticationServiceWebReference.CreateAuthRes response, out string errorMessage, out string comunicationMessage)
        {
            comunicationMessage = string.Empty;

            if (response.comunicazioni != null)
            {
                foreach (var comunicazione in response.comunicazioni)
                {
                    var codiceComunicazione = comunicazione.codice;
                    var descrizioneComunicazione = comunicazione.messaggio;
                    // A notice with message "M" and code "C" gives "M (codice = C)". With an empty
                    // message it gives "codice = C", and with both empty it adds nothing.
                    if (descrizioneComunicazione != string.Empty)
                    {
                        comunicationMessage += (!string.IsNullOrWhiteSpace(comunicationMessage) ? Environment.NewLine : string.Empty) + descrizioneComunicazione +
                                               " (codice = " + codiceComunicazione + ")";
                    }
                    else if (codiceComunicazione != string.Empty)
                    {
                        comunicationMessage += (!string.IsNullOrWhiteSpace(comunicationMessage) ? Environment.NewLine : string.Empty) + "codice = " + codiceComunicazione;
                    }
                    else
                    {
                        comunicationMessage += string.Empty;
                    }
                }
            }

            errorMessage = string.Empty;

            if (response.errori != null)
            {
                foreach (var errore in response.errori)
                {
                    var errorCode = errore.codEsito;
                    // Entries with codEsito "0000" are skipped, so they never appear in
                    // errorMessage.
                    if (errorCode.Equals("0000"))
                        continue;
                    var errorDescription = errore.descrEsito;
                    var errorType = errore.tipoErrore;
                    var errorTypeMessage = !string.IsNullOrWhiteSpace(errorType) ? "(" + errorType + ")" : string.Empty;

                    if (errorDescription != string.Empty)
                    {
                        // Example: descrEsito "D", codEsito "12" and tipoErrore "T" give "D
                        // (codice = 12 (T))"; with no type the result is "D (codice = 12 )".
                        errorMessage += (!string.IsNullOrWhiteSpace(errorMessage) ? Environment.NewLine : string.Empty) + errorDescription + " (codice = " + errorCode + " " + errorTypeMessage + ")";
                    }
                    else if (errorCode != string.Empty)
                    {
                        errorMessage += (!string.IsNullOrWhiteSpace(errorMessage) ? Environment.NewLine : string.Empty) + "codice = " + errorCode + " " + errorTypeMessage;
                    }
                    else
                    {
                        errorMessage += string.Empty;
                    }
                }
            }

            // Only "0000" and "0001" count as success; "9999" and every other code, null included,
            // return false.
            switch (response.codEsito)
            {
                case "0000":
                case "0001":
                    return true;
                case "9999":
                    return false;
                default:
                    return false;
            }
        }
        

        /// <summary>
        /// Follows the same flow as InvokeServiceAuth2F against the second service. The request
        /// also carries an SSA code and contesto, and the reply counts as success only when
        /// codEsito is "0".
        /// </summary>
        public static bool InvokeServiceAuth2F_AllServices(
            string intestatarioCodiceFiscale,
            string intestatarioCodiceRegione,
            string intestatarioCodiceAsl,
            string intestatarioCodiceSSA,
            string intestatarioCodiceStrutturaSanitaria,
            string contesto,
            Credentials credenzialiPerDemat,
            X509Certificate2 certificatoAutenticazionePerDemat,
            out string errorMessage,
            out string comunicationMessage,
            string forcedEndpoint = "",
            int timeout = 8000,
            DelegateLogHelper logHelper = null
        )
        {
            // This overwrites the same process-wide setting that InvokeServiceAuth2F sets, with
            // the same value.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

            var cert = new X509Certificate2(Resources.Properties.Resources.SanitelCF);
            var provider = (System.Security.Cryptography.RSACryptoServiceProvider)cert.PublicKey.Key;

            var client = GetClient_Auth2F_AllServices(
                credenzialiPerDemat,
                certificatoAutenticazionePerDemat,
                forcedEndpoint,
                timeout,
                logHelper
            );
            var req = GetRequest_Auth2F_AllServices(
                intestatarioCodiceFiscale,
                intestatarioCodiceRegione,
                intestatarioCodiceAsl,
                intestatarioCodiceSSA,
                intestatarioCodiceStrutturaSanitaria,
                provider,
                credenzialiPerDemat.Pincode,
                contesto);


            logHelper?.LogDebug("Chiamata al servizio invioPrescritto...");

            const string xmlFileName = "";
            Auth2F_ForAllServices_ServiceWebReference.CreateAuthRes resAuth2F = null;
            try
            {
                logHelper?.LogDebug($"request sent at {DateTime.Now:dd/MM/yyyy hh:mm:ss.fff}");
                // As in the first chain, client.create runs only when GetForcedResponse returns
                // null; any exception returns false with its message.
                resAuth2F = MilleUtils.GetForcedResponse<Auth2F_ForAllServices_ServiceWebReference.CreateAuthRes>(xmlFileName) ?? client.create(req);
            }
            catch (Exception ex)
            {
                logHelper?.LogError(ex.Message, ex);

                errorMessage = ex.Message;
                comunicationMessage = string.Empty;

                return false;
            }
            finally
            {
                // The traced XML is logged under this method's name, on both the success and the
                // failure path.
                logHelper?.LogDebug($"response received at {DateTime.Now:dd/MM/yyyy hh:mm:ss.fff}");

                if (TraceExtension.TraceExtension.XmlRequest != null)
                    logHelper?.LogRequest(TraceExtension.TraceExtension.XmlRequest.InnerXml, "InvokeServiceAuth2F_AllServices");
                if (TraceExtension.TraceExtension.XmlResponse != null)
                    logHelper?.LogResponse(TraceExtension.TraceExtension.XmlResponse.InnerXml, "InvokeServiceAuth2F_AllServices");
            }
            return ProcessResponse_Auth2F_AllServices(resAuth2F, out errorMessage, out comunicationMessage);
        }


        /// <summary>
        /// Applies the same rules as GetClient_Auth2F for credentials, timeout and the global
        /// proxy; only the client type and the default endpoint differ.
        /// </summary>
        private static Auth2F_ForAllServices_ServiceWebReference.authenticationservice GetClient_Auth2F_AllServices(
            Credentials credenzialiPerDemat,
            X509Certificate2 certificatoAutenticazionePerDemat,
            string endpoint = "",
            int timeout = 8000,
            DelegateLogHelper logHelper = null
        )
        {
            var client = new Auth2F_ForAllServices_ServiceWebReference.authenticationservice();

            if (string.IsNullOrWhiteSpace(endpoint))
                endpoint = "https://servizits.sanita.finanze.it/a2f-auth-ws/soap/v1/authentication-service";

            logHelper?.LogDebug("url invio demat: " + endpoint);
            client.Url = endpoint;

            if (certificatoAutenticazionePerDemat != null)
                client.ClientCertificates.Add(certificatoAutenticazionePerDemat);
            else
            {
                var credentials = new System.Net.NetworkCredential(credenzialiPerDemat.Username, credenzialiPerDemat.Password);
                client.Credentials = credentials;

                client.Username = credenzialiPerDemat.Username;
                client.Password = credenzialiPerDemat.Password;
            }

            client.Timeout = timeout > 0 ? timeout : 8000;
            logHelper?.LogDebug("timeout: " + timeout);

            System.Net.WebRequest.DefaultWebProxy = null;

            if (!string.IsNullOrEmpty(credenzialiPerDemat.ProxyServer))
            {
                var webProxy = new System.Net.WebProxy(credenzialiPerDemat.ProxyServer, true);

                if (!string.IsNullOrEmpty(credenzialiPerDemat.ProxyUsername) && !string.IsNullOrEmpty(credenzialiPerDemat.ProxyPassword))
                    webProxy.Credentials = new System.Net.NetworkCredential(credenzialiPerDemat.ProxyUsername, credenzialiPerDemat.ProxyPassword);
                else
                    webProxy.UseDefaultCredentials = true;

                System.Net.WebRequest.DefaultWebProxy = webProxy;
            }

            return client;
        }


        /// <summary>
        /// The fiscal code goes into both userId and cfUtente. The PIN goes into identificativo
        /// with tipo "P", under the same encryption rule as GetRequest_Auth2F. applicazione is
        /// fixed.
        /// </summary>
        private static Auth2F_ForAllServices_ServiceWebReference.CreateAuthReq GetRequest_Auth2F_AllServices(
            string intestatarioCodiceFiscale,
            string intestatarioCodiceRegione,
            string intestatarioCodiceAsl,
            string intestatarioCodiceSSA,
            string intestatarioCodiceStrutturaSanitaria,
            System.Security.Cryptography.RSACryptoServiceProvider provider,
            string pincode,
            string contesto
        )
        {
            var c = new Auth2F_ForAllServices_ServiceWebReference.CreateAuthReq()
            {
                userId = intestatarioCodiceFiscale,
                identificativo = new Auth2F_ForAllServices_ServiceWebReference.identificativo
                {
                    tipo = "P",
                    valore = !string.IsNullOrWhiteSpace(pincode)
                    ? MilleUtils.EncryptBase64(provider, pincode)
                    : pincode
                },
                cfUtente = intestatarioCodiceFiscale,
                codRegione = intestatarioCodiceRegione,
                codAslAo = intestatarioCodiceAsl,
                codSsa = string.IsNullOrEmpty(intestatarioCodiceSSA)
                    ? "000000"
                    : intestatarioCodiceSSA,
                codiceStruttura = intestatarioCodiceStrutturaSanitaria,
                contesto = contesto,
                applicazione = "PRESCRITTORE"
            };
            return c;
        }


        /// <summary>
        /// Formats notices and errors exactly as ProcessResponse_Auth2F does, but skips errors
        /// whose codEsito is "0" instead of "0000".
        /// </summary>
        private static bool ProcessResponse_Auth2F_AllServices(Auth2F_ForAllServices_ServiceWebReference.CreateAuthRes response, out string errorMessage, out string comunicationMessage)
        {
            comunicationMessage = string.Empty;

            if (response.comunicazioni != null)
            {
                foreach (var comunicazione in response.comunicazioni)
                {
                    var codiceComunicazione = comunicazione.codice;
                    var descrizioneComunicazione = comunicazione.messaggio;
                    if (descrizioneComunicazione != string.Empty)
                    {
                        comunicationMessage += (!string.IsNullOrWhiteSpace(comunicationMessage) ? Environment.NewLine : string.Empty) + descrizioneComunicazione +
                                               " (codice = " + codiceComunicazione + ")";
                    }
                    else if (codiceComunicazione != string.Empty)
                    {
                        comunicationMessage += (!string.IsNullOrWhiteSpace(comunicationMessage) ? Environment.NewLine : string.Empty) + "codice = " + codiceComunicazione;
                    }
                    else
                    {
                        comunicationMessage += string.Empty;
                    }
                }
            }

            errorMessage = string.Empty;

            if (response.errori != null)
            {
                foreach (var errore in response.errori)
                {
                    var errorCode = errore.codEsito;
                    if (errorCode.Equals("0"))
                        continue;
                    var errorDescription = errore.descrEsito;
                    var errorType = errore.tipoErrore;
                    var errorTypeMessage = !string.IsNullOrWhiteSpace(errorType) ? "(" + errorType + ")" : string.Empty;

                    if (errorDescription != string.Empty)
                    {
                        errorMessage += (!string.IsNullOrWhiteSpace(errorMessage) ? Environment.NewLine : string.Empty) + errorDescription + " (codice = " + errorCode + " " + errorTypeMessage + ")";
                    }
                    else if (errorCode != string.Empty)
                    {
                        errorMessage += (!string.IsNullOrWhiteSpace(errorMessage) ? Environment.NewLine : string.Empty) + "codice = " + errorCode + " " + errorTypeMessage;
                    }
                    else
                    {
                        errorMessage += string.Empty;
                    }
                }
            }

            // Only "0" means success here, so a reply code of "0000" returns false from this
            // service.
            switch (response.codEsito)
            {
                case "0":
                    return true;
                default:
                    return false;
            }
        }
    }
}
