// Stand-in for the FhirClient of Firely's SDK (1.x, HttpWebRequest-based): transaction, search and read in FHIR XML.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Hl7.Fhir.Model;
using Hl7.Fhir.Serialization;

namespace Hl7.Fhir.Rest
{
    public enum SummaryType { True, Text, Data, Count, False }

    public enum ResourceFormat { Xml, Json, Unknown }

    public enum Prefer { ReturnRepresentation, ReturnMinimal }

    public class BeforeRequestEventArgs : EventArgs
    {
        public BeforeRequestEventArgs(HttpWebRequest rawRequest, byte[] body)
        {
            RawRequest = rawRequest;
            Body = body;
        }

        public HttpWebRequest RawRequest { get; }
        public byte[] Body { get; }
    }

    public class AfterResponseEventArgs : EventArgs
    {
        public AfterResponseEventArgs(HttpWebResponse rawResponse, byte[] body)
        {
            RawResponse = rawResponse;
            Body = body;
        }

        public HttpWebResponse RawResponse { get; }
        public byte[] Body { get; }
    }

    /// <summary> Raised for an answer with an error status; the message carries the server's OperationOutcome </summary>
    public class FhirOperationException : Exception
    {
        public FhirOperationException(string message, HttpStatusCode status, OperationOutcome outcome) : base(message)
        {
            Status = status;
            Outcome = outcome;
        }

        public HttpStatusCode Status { get; }
        public OperationOutcome Outcome { get; }
    }

    public class FhirClient
    {
        private readonly string endpoint;

        /// <summary>
        /// The verifyFhirVersion argument is ignored here, whereas in the SDK true makes the client
        /// check the server's FHIR version against its metadata before the first call.
        /// </summary>
        public FhirClient(string endpoint, bool verifyFhirVersion = true)
        {
            this.endpoint = endpoint.TrimEnd('/') + "/";
        }

        public event EventHandler<BeforeRequestEventArgs> OnBeforeRequest;
        public event EventHandler<AfterResponseEventArgs> OnAfterResponse;

        /// <summary>
        /// PreferredFormat changes nothing in this stub: every request asks for and sends FHIR XML,
        /// while the SDK switches to JSON when it is set to Json.
        /// </summary>
        public ResourceFormat PreferredFormat { get; set; } = ResourceFormat.Xml;
        public Prefer PreferredReturn { get; set; } = Prefer.ReturnRepresentation;
        public ParserSettings ParserSettings { get; set; } = new ParserSettings();
        public int Timeout { get; set; } = 100000;

        public byte[] LastBody { get; private set; }
        public string LastBodyAsText => LastBody == null ? null : Encoding.UTF8.GetString(LastBody);
        public Resource LastBodyAsResource => LastBody == null || LastBody.Length == 0 ? null : (Resource)new FhirXmlParser(ParserSettings).Parse(LastBodyAsText);

        public Bundle Transaction(Bundle bundle) => Send<Bundle>("POST", endpoint, bundle);

        public Bundle Search<TResource>(string[] criteria) where TResource : Resource, new() =>
            Send<Bundle>("GET", endpoint + typeof(TResource).Name + (criteria != null && criteria.Length > 0 ? "?" + string.Join("&", criteria) : string.Empty), null);

        public TResource Read<TResource>(string location) where TResource : Resource =>
            Send<TResource>("GET", Uri.IsWellFormedUriString(location, UriKind.Absolute) ? location : endpoint + location.TrimStart('/'), null);

        private TResult Send<TResult>(string method, string url, Resource body) where TResult : Resource
        {
            LastBody = null;
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = Timeout;
            request.Accept = "application/fhir+xml";
            request.Headers["Prefer"] = PreferredReturn == Prefer.ReturnMinimal ? "return=minimal" : "return=representation";
            byte[] content = body == null ? null : Encoding.UTF8.GetBytes(new FhirXmlSerializer().SerializeToString(body));
            OnBeforeRequest?.Invoke(this, new BeforeRequestEventArgs(request, content));
            if (content != null)
            {
                request.ContentType = "application/fhir+xml; charset=utf-8";
                using (var stream = request.GetRequestStream())
                    stream.Write(content, 0, content.Length);
            }

            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException ex) when (ex.Response is HttpWebResponse error) { response = error; }
            using (response)
            using (var bytes = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(bytes);
                LastBody = bytes.ToArray();
                OnAfterResponse?.Invoke(this, new AfterResponseEventArgs(response, LastBody));
                var resource = LastBodyAsResource;
                if ((int)response.StatusCode >= 300)
                {
                    var outcome = resource as OperationOutcome;
                    throw new FhirOperationException("Operation was unsuccessful, and returned status " + (int)response.StatusCode + ". OperationOutcome: "
                        + (outcome == null ? LastBodyAsText : string.Join("; ", outcome.Issue.Select(i => i.Diagnostics))), response.StatusCode, outcome);
                }
                return resource as TResult;
            }
        }
    }
}
