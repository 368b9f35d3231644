// Stand-in Veneto FHIR server: transaction bundles stored in memory, patient search and read, in FHIR XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Hl7.Fhir.Model;
using Hl7.Fhir.Serialization;

namespace StandIn
{
    public class FhirServer
    {
        private readonly Dictionary<string, Resource> resources = new Dictionary<string, Resource>();
        private int lastId;

        /// <summary> The stored resource of that type and id, or null </summary>
        public Resource Get(string type, string id)
        {
            lock (resources)
                return resources.TryGetValue(type + "/" + id, out var resource) ? resource : null;
        }

        public int Handle(HttpListenerRequest request, string body, out string contentType, out string answer)
        {
            contentType = "application/fhir+xml";
            string[] path = request.Url.AbsolutePath.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            Resource result;
            int status = 200;
            lock (resources)
            {
                if (request.HttpMethod == "POST" && path.Length == 0)
                    result = Transaction(new FhirXmlParser().Parse(body) as Bundle);
                else if (request.HttpMethod == "GET" && path.Length == 1)
                    result = Search(path[0], request.Url.Query.TrimStart('?'));
                else if (request.HttpMethod == "GET" && path.Length == 2)
                {
                    result = Get(path[0], path[1]);
                    if (result == null)
                    {
                        result = Outcome("not-found", "Risorsa " + path[0] + "/" + path[1] + " non trovata");
                        status = 404;
                    }
                }
                else
                    result = Outcome("not-supported", "Operazione non supportata: " + request.HttpMethod + " " + request.Url.AbsolutePath);
            }
            if (result is OperationOutcome && status == 200)
                status = 400;
            answer = new FhirXmlSerializer().SerializeToString(result);
            return status;
        }

        private Resource Transaction(Bundle bundle)
        {
            if (bundle?.Type != Bundle.BundleType.Transaction)
                return Outcome("invalid", "Atteso un Bundle di tipo transaction");
            var response = new Bundle { Type = Bundle.BundleType.TransactionResponse };
            foreach (var entry in bundle.Entry)
            {
                var resource = entry.Resource;
                string type = resource.GetType().Name;
                bool update = entry.Request?.Method == Bundle.HTTPVerb.PUT;
                // Each resource is stored exactly as sent, so a reference to another entry's
                // fullUrl (such as a urn:uuid value) is kept as it is; a FHIR server processing a
                // transaction must rewrite such references to the ids it assigns.
                resource.Id = update ? entry.Request.Url.Split('/').Last() : (++lastId).ToString();
                resources[type + "/" + resource.Id] = resource;
                response.Entry.Add(new Bundle.EntryComponent
                {
                    Response = new Bundle.ResponseComponent { Status = update ? "200 OK" : "201 Created", Location = type + "/" + resource.Id + "/_history/1" }
                });
            }
            return response;
        }

        /// <summary>
        /// Parameters: identifier=[system|]value, general-practitioner:identifier=[system|]value,
        /// _has:CarePlan:subject:definition=reference (subject of a care plan with that definition, not cancelled)
        /// </summary>
        private Resource Search(string type, string query)
        {
            var found = resources.Values.Where(r => r.GetType().Name == type).ToList();
            foreach (var parameter in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = parameter.Split(new[] { '=' }, 2);
                string name = Uri.UnescapeDataString(pair[0]), value = pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : string.Empty;
                if (name == "identifier")
                    found = found.Where(r => (r as Patient)?.Identifier.Any(i => Matches(i, value)) ?? false).ToList();
                else if (name == "general-practitioner:identifier")
                    found = found.Where(r => (r as Patient)?.GeneralPractitioner.Any(g => g.Identifier != null && Matches(g.Identifier, value)) ?? false).ToList();
                else if (name == "_has:CarePlan:subject:definition")
                    found = found.Where(r => resources.Values.OfType<CarePlan>().Any(c => c.Status != CarePlan.CarePlanStatus.Cancelled
                        && c.Subject?.Reference == type + "/" + r.Id && c.Definition.Any(d => d.Reference == value))).ToList();
                else
                    return Outcome("not-supported", "Parametro di ricerca non supportato: " + name);
            }
            var bundle = new Bundle { Type = Bundle.BundleType.Searchset, Total = found.Count };
            bundle.Entry.AddRange(found.Select(r => new Bundle.EntryComponent { FullUrl = type + "/" + r.Id, Resource = r }));
            return bundle;
        }

        private static bool Matches(Identifier identifier, string value)
        {
            int bar = value.IndexOf('|');
            return bar < 0 ? identifier.Value == value : identifier.System == value.Substring(0, bar) && identifier.Value == value.Substring(bar + 1);
        }

        private static OperationOutcome Outcome(string code, string text)
        {
            var outcome = new OperationOutcome();
            outcome.Issue.Add(new OperationOutcome.IssueComponent { Severity = OperationOutcome.IssueSeverity.Error, Code = code, Diagnostics = text });
            return outcome;
        }
    }
}
