/*
 * Wraps the FHIR client to send transactions, searches and reads to one base URL, adding Basic
 * authorization, an optional client certificate and a timeout to each outgoing HTTP request. Each
 * public call records its name in m_MethodName, creates a new FhirClient and hooks the two event
 * handlers, which write the raw request and response to log files named after that call. When the
 * client yields no typed result but a body arrived, the parsed body is returned or raised instead.
 * Static helpers build a configured instance, run Search through reflection for a type named at
 * runtime, and serialize to JSON or XML.
 */
using System;
using Hl7.Fhir.Serialization;
using Hl7.Fhir.Model;
using Hl7.Fhir.Rest;
using Eu.Teltaza.MilleCommons.Beans;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Text;

namespace Eu.Teltaza.MilleCommons.FhirManager
{
    public class FhirManager
    {
        /// <summary>
        /// Set at the start of each public call and read by the request and response handlers, so
        /// both log files and error entries carry the name of the call in progress, e.g.
        /// "SearchPatient" or "ReadCarePlan".
        /// </summary>
        private string m_MethodName;
        private string m_BaseUrl;
        private string m_Base64SamlToken;
        private X509Certificate2 m_Certificate = null;
        private int m_Timeout = 0;

        public string BaseUrl { get => m_BaseUrl; set => m_BaseUrl = value; }
        public string Base64SamlToken { get => m_Base64SamlToken; set => m_Base64SamlToken = value; }
        public X509Certificate2 Certificate { get => m_Certificate; set => m_Certificate = value; }
        /// <summary>
        /// The getter falls back to 30000 when nothing positive was set, but the request handler
        /// reads the field, not this property. With 0 a request keeps the client timeout chosen by
        /// the calling method (60000 for SendBundle). With 45000 every request gets 45000.
        /// </summary>
        public int Timeout { get => m_Timeout > 0 ? m_Timeout : 30000; set => m_Timeout = value; }

        protected LogExFunction _delegateLog { get; set; }

        // MI 00016719 ini
        protected LogFileFunction _delegateLogFile { get; set; }

        protected void LogRequest(string logString, string service, string fileExt = ".xml")
        {
            _delegateLogFile?.Invoke(logString, LogCommon.GetRequestFilename(service, fileExt), false);
        }

        protected void LogResponse(string logString, string service, string fileExt = ".xml")
        {
            _delegateLogFile?.Invoke(logString, LogCommon.GetResponseFilename(service, fileExt), false);
        }
        // MI 00016719 fine

        public FhirManager(string baseUrl, LogExFunction delegateLog, LogFileFunction delegateLogFile) // MI 00016719
        {
            m_BaseUrl = baseUrl;
            _delegateLog = delegateLog;
            _delegateLogFile = delegateLogFile; // MI 00016719
        }

        public Resource SendBundle(Bundle bundle)
        {
            m_MethodName = nameof(SendBundle);

            // ServicePointManager settings are process-wide, so this callback and protocol set
            // apply to every HTTP call in the process, not only this client. The callback accepts
            // a server certificate only when the platform reports no SSL policy errors.
            ServicePointManager.ServerCertificateValidationCallback = (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            var fhirClient = new FhirClient(BaseUrl, false);
            fhirClient.OnBeforeRequest += FhirClient_OnBeforeRequest; // MI 00016719
            fhirClient.OnAfterResponse += FhirClient_OnAfterResponse; // MI 00016719
            fhirClient.PreferredFormat = ResourceFormat.Xml;
            // Asks the server for a minimal reply, so Transaction may return null even on success;
            // the LastBody checks below cover that case.
            fhirClient.PreferredReturn = Prefer.ReturnMinimal;
            // Lets the parser accept enum codes it does not know instead of failing on them, which
            // only transactions enable.
            fhirClient.ParserSettings.AllowUnrecognizedEnums = true;

            fhirClient.Timeout = 60000;

            Resource result = null;
            try
            {
                result = fhirClient.Transaction(bundle);
            }
            catch (System.Exception ex)
            {
                // (MC 15032924) Change for JsonConvert error in request response
                if (result == null && fhirClient.LastBody != null)
                {
                    // If the call throws after a response body was parsed, that body (for example
                    // an OperationOutcome) is returned to the caller in place of the exception.
                    // Without a body the exception is rethrown unchanged.
                    return fhirClient.LastBodyAsResource;
                }
                throw;
            }

            // (MC 15032924) Change for JsonConvert error in request response
            if (result == null && fhirClient.LastBody != null)
            {
                return fhirClient.LastBodyAsResource;
            }

            return result;
        }

        /// <summary>
        /// Returns null with operationOutcome set when the server answered with an OperationOutcome
        /// instead of a Bundle. Any other body that yields no Bundle is raised as an Exception
        /// carrying the raw response text.
        /// </summary>
        public Bundle Search<TResource>(string[] criteria, out OperationOutcome operationOutcome)
              where TResource : Resource, new()
        {
            Bundle result = null;
            operationOutcome = null;

            m_MethodName = nameof(Search) + typeof(TResource).Name;

            ServicePointManager.ServerCertificateValidationCallback = (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            var fhirClient = new FhirClient(BaseUrl, false);
            fhirClient.OnBeforeRequest += FhirClient_OnBeforeRequest; // MI 00016719
            fhirClient.OnAfterResponse += FhirClient_OnAfterResponse; // MI 00016719
            fhirClient.PreferredFormat = ResourceFormat.Xml;
            fhirClient.PreferredReturn = Prefer.ReturnMinimal;

            fhirClient.Timeout = 30000;

            result = fhirClient.Search<TResource>(criteria);

            // (MC 15032924) Change for JsonConvert error in request response
            if (result == null && fhirClient.LastBody != null)
            {
                if (fhirClient.LastBodyAsResource is OperationOutcome)
                    operationOutcome = (OperationOutcome)fhirClient.LastBodyAsResource;
                else
                    throw new Exception(fhirClient.LastBodyAsText);
            }

            return result;
        }

        /// <summary>
        /// The return type is Resource, not TResource, because the fallback paths may return
        /// whatever body the server sent, such as an OperationOutcome.
        /// </summary>
        public Resource Read<TResource>(string location) where TResource : Resource
        {
            TResource result = null;

            m_MethodName = nameof(Read) + typeof(TResource).Name;

            ServicePointManager.ServerCertificateValidationCallback = (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            var fhirClient = new FhirClient(BaseUrl, false);
            fhirClient.OnBeforeRequest += FhirClient_OnBeforeRequest; // MI 00016719
            fhirClient.OnAfterResponse += FhirClient_OnAfterResponse; // MI 00016719
            fhirClient.PreferredFormat = ResourceFormat.Xml;
            fhirClient.PreferredReturn = Prefer.ReturnMinimal;

            fhirClient.Timeout = 30000;

            try
            {
                result = fhirClient.Read<TResource>(location);
            }
            catch (Exception ex)
            {

                // (MC 15032924) Change for JsonConvert error in request response
                if (result == null && fhirClient.LastBody != null)
                {
                    return fhirClient.LastBodyAsResource;
                }
                // Only reached when no body was received, so just transport or client errors are
                // logged here before being rethrown.
                _delegateLog?.Invoke(ex.Message, LogLevel.Error, m_MethodName, ex); // MI 00014729
                throw ex;
            }

            // (MC 15032924) Change for JsonConvert error in request response
            if (result == null && fhirClient.LastBody != null)
            {
                return fhirClient.LastBodyAsResource;
            }

            return result;
        }

        public Resource DeleteCarePlan(Bundle bundle)
        {
            // Takes the first entry whose resource type is exactly CarePlan. With no such entry,
            // Find returns null and reading Resource throws NullReferenceException.
            CarePlan carePlanEntry = (CarePlan)bundle.Entry.Find(match: (Bundle.EntryComponent en) => en.Resource.GetType() == typeof(CarePlan)).Resource;
            // Changes the caller's bundle in place; the whole bundle, with this status, is then
            // sent as a transaction.
            carePlanEntry.Status = CarePlan.CarePlanStatus.Cancelled;

            return SendBundle(bundle);
        }

        private void FhirClient_OnBeforeRequest(object sender, BeforeRequestEventArgs e)
        {
            // (MC 15032924) Export request and response
            string logData = string.Empty;

            // The stored value is already Base64, so it is sent as is after "Basic ". An empty
            // token adds no header.
            if (!string.IsNullOrEmpty(this.Base64SamlToken)) e.RawRequest.Headers.Add("Authorization", "Basic " + this.Base64SamlToken);
            if (this.Certificate != null)
                e.RawRequest.ClientCertificates.Add(this.Certificate);
            // The field is checked rather than the Timeout property so that its 30000 default does
            // not override the per-method client timeout.
            if (m_Timeout > 0) e.RawRequest.Timeout = m_Timeout;

            try
            {
                // (MC 15032924) Export request and response
                logData = $@"{e.RawRequest.Method} {e.RawRequest.Address.AbsoluteUri} ";
                foreach (string key in e.RawRequest.Headers.AllKeys)
                {
                    // The Authorization value is masked as "***" so the token never reaches the
                    // request log. The comparison ignores case.
                    string headerValue = string.Equals(key, "Authorization", StringComparison.OrdinalIgnoreCase) ? "***" : e.RawRequest.Headers[key];
                    logData = $@"{logData}{key}: {headerValue} ";
                }
                if (e.Body != null && e.Body.Length > 0)
                {
                    // The body is decoded as UTF-8 and placed after the space-separated method,
                    // URL and headers, on its own lines.
                    logData = $@"{logData}{Environment.NewLine} {Encoding.UTF8.GetString(e.Body)}{Environment.NewLine}";
                }
            }
            catch (Exception ex)
            {
                _delegateLog?.Invoke(ex.Message, LogLevel.Error, m_MethodName, ex); // MI 00014729
                throw ex;
            }

            LogRequest(logData, m_MethodName); // MI 00016719
        }

        private void FhirClient_OnAfterResponse(object sender, AfterResponseEventArgs e)
        {
            // (MC 15032924) Export request and response
            string logData = string.Empty;

            try
            {
                // (MC 15032924) Export request and response
                foreach (string key in e.RawResponse.Headers.AllKeys)
                {
                    // Response headers are logged unmasked.
                    logData = $@"{logData}{key}: {e.RawResponse.Headers[key]} ";
                }
                if (e.Body != null && e.Body.Length > 0)
                {
                    logData = $@"{logData}{Environment.NewLine} {Encoding.UTF8.GetString(e.Body)}";
                }
            }
            catch (Exception ex)
            {
                _delegateLog?.Invoke(ex.Message, LogLevel.Error, m_MethodName, ex); // MI 00014729
                throw ex;
            }

            LogResponse(logData, m_MethodName); // MI 00016719
        }

        public static string FhirServiceSearch(string baseUrl, string resourceString, string[] criteria, string tokenSAML, X509Certificate2 certificateToOpenChannel, int timeout, LogExFunction delegateLog, LogFileFunction delegateLogFile)
        {
            string result = string.Empty;

            // Builds an assembly-qualified name, e.g. "Hl7.Fhir.Model.Patient" becomes
            // "Hl7.Fhir.Model.Patient, Hl7.Fhir.STU3.Core". An unknown name gives null, which
            // makes MakeGenericMethod fail inside the core method, where it is logged and
            // rethrown.
            Type resourceType = Type.GetType(resourceString + ", Hl7.Fhir.STU3.Core");
            Bundle bundle = FhirServiceSearchCore(baseUrl, resourceType, criteria, tokenSAML, certificateToOpenChannel, timeout, delegateLog, delegateLogFile);

            try
            {
                // A null bundle occurs when the search returned nothing and no body arrived; the
                // method then returns the empty string.
                if (bundle != null)
                {
                    FhirJsonSerializer serializer = new FhirJsonSerializer();
                    result = serializer.SerializeToString(bundle);
                }
            }
            catch (Exception ex)
            {
                delegateLog.Invoke(ex.Message, LogLevel.Error, MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

            return result;
        }

        public static Bundle FhirServiceSearchCore(string baseUrl, Type resourceType, string[] criteria, string tokenSAML, X509Certificate2 certificateToOpenChannel, int timeout, LogExFunction delegateLog, LogFileFunction delegateLogFile)
        {
            // Runs before any try block, so a null token throws ArgumentNullException here without
            // being logged. A token "ab" becomes bytes 61 62 and then "YWI=".
            byte[] tokenSAMLByte = Encoding.UTF8.GetBytes(tokenSAML);

            FhirManager fhirManager;
            try
            {
                fhirManager = new FhirManager(baseUrl, delegateLog, delegateLogFile); // MI 00016719
                fhirManager.Base64SamlToken = Convert.ToBase64String(tokenSAMLByte, 0, tokenSAMLByte.Length);
                fhirManager.Certificate = certificateToOpenChannel;
                fhirManager.Timeout = timeout;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            Bundle bundle = null;
            try
            {
                OperationOutcome operationOutcome = null;

                // The array slot stands for Search's out parameter; reflection writes the out
                // value back into index 1 after Invoke.
                object[] searchArguments = { criteria, operationOutcome };
                try
                {
                    bundle = (Bundle)typeof(FhirManager).GetMethod(nameof(Search)).MakeGenericMethod(resourceType).Invoke(fhirManager, searchArguments);
                }
                catch (TargetInvocationException ex)
                {
                    // Reflection wraps exceptions thrown by Search in TargetInvocationException;
                    // rethrowing the inner one lets the outer catch log the real error message.
                    throw ex.InnerException;
                }
                operationOutcome = (OperationOutcome)searchArguments[1];

                // Search returned an OperationOutcome instead of a Bundle, so it is raised as an
                // Exception whose message is the outcome serialized to XML.
                if (bundle == null && operationOutcome != null)
                {
                    FhirXmlSerializer serializer = new FhirXmlSerializer();
                    throw new Exception(serializer.SerializeToString(operationOutcome));
                }
            }
            catch (Exception ex)
            {
                delegateLog.Invoke(ex.Message, LogLevel.Error, MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

            return bundle;
        }

        /// <summary>
        /// Defaults serialize the full resource with no summary, the default root element and no
        /// element filter.
        /// </summary>
        public static string FhirXmlSerialize(Base instance, SummaryType summary = SummaryType.False, string root = null, string[] elements = null)
        {
            FhirXmlSerializer serializer = new FhirXmlSerializer();
            return serializer.SerializeToString(instance, summary, root, elements);
        }

        public static Base FhirXmlDeserialize(string xml, Type dataType = null)
        {
            FhirXmlParser parser = new FhirXmlParser();
            return parser.Parse(xml, dataType);
        }
    }
}
