// Stand-in for the FHIR STU3 model of Firely's SDK: only the classes and members that this project calls.
using System.Collections.Generic;

namespace Hl7.Fhir.Model
{
    /// <summary> Every FHIR element; its public properties are its FHIR children (name in camelCase) </summary>
    public abstract class Base
    {
    }

    public abstract class Resource : Base
    {
        public string Id { get; set; }
    }

    public class Identifier : Base
    {
        public string System { get; set; }
        public string Value { get; set; }
    }

    public class HumanName : Base
    {
        public string Family { get; set; }
        public List<string> Given { get; set; } = new List<string>();
    }

    public class ResourceReference : Base
    {
        public string Reference { get; set; }
        public Identifier Identifier { get; set; }
    }

    public enum AdministrativeGender { Male, Female, Other, Unknown }

    public class Patient : Resource
    {
        public List<Identifier> Identifier { get; set; } = new List<Identifier>();
        public List<HumanName> Name { get; set; } = new List<HumanName>();
        public AdministrativeGender? Gender { get; set; }
        public string BirthDate { get; set; }
        public List<ResourceReference> GeneralPractitioner { get; set; } = new List<ResourceReference>();
    }

    public class CarePlan : Resource
    {
        public enum CarePlanStatus { Draft, Active, Suspended, Completed, EnteredInError, Cancelled, Unknown }

        public List<ResourceReference> Definition { get; set; } = new List<ResourceReference>();
        public CarePlanStatus? Status { get; set; }
        public ResourceReference Subject { get; set; }
    }

    public class OperationOutcome : Resource
    {
        public enum IssueSeverity { Fatal, Error, Warning, Information }

        public class IssueComponent : Base
        {
            public IssueSeverity? Severity { get; set; }
            /// <summary>
            /// Code is a plain string in this stub, where the SDK types it as the
            /// OperationOutcome.IssueType enum.
            /// </summary>
            public string Code { get; set; }
            public string Diagnostics { get; set; }
        }

        public List<IssueComponent> Issue { get; set; } = new List<IssueComponent>();
    }

    public class Bundle : Resource
    {
        public enum BundleType { Document, Message, Transaction, TransactionResponse, Batch, BatchResponse, History, Searchset, Collection }

        public enum HTTPVerb { GET, POST, PUT, DELETE }

        public class RequestComponent : Base
        {
            public HTTPVerb? Method { get; set; }
            public string Url { get; set; }
        }

        public class ResponseComponent : Base
        {
            public string Status { get; set; }
            public string Location { get; set; }
        }

        public class EntryComponent : Base
        {
            public string FullUrl { get; set; }
            public Resource Resource { get; set; }
            public RequestComponent Request { get; set; }
            public ResponseComponent Response { get; set; }
        }

        public BundleType? Type { get; set; }
        public int? Total { get; set; }
        public List<EntryComponent> Entry { get; set; } = new List<EntryComponent>();
    }
}
