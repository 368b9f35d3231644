/*
 * Tests the FHIR manager against an in-process FHIR server. Each test instance starts a Server on
 * a free port whose requests are answered by FhirServer.Handle, and builds a manager pointed at
 * that URL with a file-logging delegate that records "file|text" strings in logFiles. Tests send
 * transaction bundles built by Transaction, then check the answers, and check the stored resources
 * directly through fhir.Get. The tests cover search, read, XML round trips and request/response
 * logging. xUnit creates a new instance per test, so each test starts with an empty store and its
 * own server, released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eu.Teltaza.MilleCommons.Beans;
using Hl7.Fhir.Model;
using StandIn;
using Xunit;
using FhirManagerClass = Eu.Teltaza.MilleCommons.FhirManager.FhirManager;
using Patient = Hl7.Fhir.Model.Patient;

namespace Mille.Tests
{
    public class FhirManagerTests : IDisposable
    {
        /// <summary>
        /// Holds what the server stores; tests read it directly to check what a bundle actually
        /// saved, independent of the manager's own read path.
        /// </summary>
        private readonly FhirServer fhir = new FhirServer();
        private readonly Server server;
        private readonly List<string> logFiles = new List<string>();
        private readonly FhirManagerClass manager;

        public FhirManagerTests()
        {
            server = new Server(Server.FreePort(), fhir.Handle);
            // The third argument is the file logger; the overwrite flag is ignored and each call
            // appends "file|text", so the logging test can pick request and response files by
            // their name prefix.
            manager = new FhirManagerClass(server.Url, null, (text, file, overwrite) => logFiles.Add(file + "|" + text));
        }

        /// <summary>
        /// Only the server holds a listener to release; the store and the manager are dropped with
        /// the instance.
        /// </summary>
        public void Dispose() => server.Dispose();

        /// <summary>
        /// The first identifier carries the fiscal code and the second the MPI system; callers rely
        /// on this order when they read Identifier[0] or reassign Identifier[1].System. It is
        /// internal static so PatientsTests can build its patients from it.
        /// </summary>
        internal static Patient NewFhirPatient(string cf, string mpi, string doctorCf) => new Patient
        {
            Identifier = { new Identifier { System = "urn:oid:2.16.840.1.113883.2.9.4.3.2", Value = cf }, new Identifier { System = "urn:mpi", Value = mpi } },
            Name = { new HumanName { Family = "ROSSI", Given = { "MARIO" } } },
            GeneralPractitioner = { new ResourceReference { Identifier = new Identifier { System = "urn:oid:2.16.840.1.113883.2.9.4.3.2", Value = doctorCf } } },
        };

        /// <summary>
        /// Chooses the request per resource: one without Id is POSTed to its type name, one with Id
        /// is PUT to "Type/Id". For example, the CarePlan given Id "2" becomes PUT CarePlan/2,
        /// which is what DeleteCarePlan receives in the first test.
        /// </summary>
        private Bundle Transaction(params Resource[] resources)
        {
            var bundle = new Bundle { Type = Bundle.BundleType.Transaction };
            bundle.Entry.AddRange(resources.Select(r => new Bundle.EntryComponent
            {
                Resource = r,
                Request = new Bundle.RequestComponent { Method = r.Id == null ? Bundle.HTTPVerb.POST : Bundle.HTTPVerb.PUT, Url = r.GetType().Name + (r.Id == null ? "" : "/" + r.Id) }
            }));
            return bundle;
        }

        [Fact]
        public void SendBundle_StoresAndAnswersThenDeleteCarePlanCancelsIt()
        {
            // "Patient/1" presumes the patient in the same bundle gets id 1. The server numbers
            // resources in entry order across types, giving Patient 1 and CarePlan 2 as the next
            // assertion shows.
            var carePlan = new CarePlan { Status = CarePlan.CarePlanStatus.Active, Subject = new ResourceReference { Reference = "Patient/1" } };
            var answer = (Bundle)manager.SendBundle(Transaction(NewFhirPatient("RSSMRA80A01H501U", "M1", "DOC"), carePlan));

            Assert.Equal(Bundle.BundleType.TransactionResponse, answer.Type);
            Assert.Equal(new[] { "Patient/1/_history/1", "CarePlan/2/_history/1" }, answer.Entry.Select(e => e.Response.Location));
            Assert.Equal("RSSMRA80A01H501U", ((Patient)fhir.Get("Patient", "1")).Identifier[0].Value);

            // Setting Id makes Transaction emit a PUT to CarePlan/2 for the stored plan; the test
            // expects that plan to stay stored with status Cancelled rather than be removed.
            carePlan.Id = "2";
            manager.DeleteCarePlan(Transaction(carePlan));
            Assert.Equal(CarePlan.CarePlanStatus.Cancelled, ((CarePlan)fhir.Get("CarePlan", "2")).Status);
        }

        [Fact]
        public void Search_FindsThePatientByIdentifier_AndAnErrorCarriesTheOutcome()
        {
            manager.SendBundle(Transaction(NewFhirPatient("RSSMRA80A01H501U", "M1", "DOC"), NewFhirPatient("BNCLRA85B41H501Y", "M2", "DOC")));

            // The "system|value" token form selects by the MPI identifier system; outcome stays
            // null when the search succeeds.
            var found = manager.Search<Patient>(new[] { "identifier=urn:mpi|M2" }, out var outcome);
            Assert.Null(outcome);
            Assert.Equal("BNCLRA85B41H501Y", ((Patient)found.Entry.Single().Resource).Identifier[0].Value);

            // The static core takes URL, resource type, parameters, token, then a 5000 timeout and
            // a level logger. The bare fiscal code without a system also matches the patient
            // stored as id 1.
            var core = FhirManagerClass.FhirServiceSearchCore(server.Url, typeof(Patient), new[] { "identifier=RSSMRA80A01H501U" }, "token", null, 5000, (s, l, n, e) => { }, null);
            Assert.Equal("1", core.Entry.Single().Resource.Id);

            // Here the type is given by its full name and the bundle comes back as JSON text, so
            // the checks work on substrings.
            string json = FhirManagerClass.FhirServiceSearch(server.Url, "Hl7.Fhir.Model.Patient", new[] { "identifier=urn:mpi|M1" }, "token", null, 5000, (s, l, n, e) => { }, null);
            Assert.Contains("\"resourceType\":\"Bundle\"", json);
            Assert.Contains("\"value\":\"RSSMRA80A01H501U\"", json);
            Assert.DoesNotContain("BNCLRA85B41H501Y", json);
            // another resource type is searched as such: no care plan is stored
            Assert.DoesNotContain("Patient", FhirManagerClass.FhirServiceSearch(server.Url, "Hl7.Fhir.Model.CarePlan", new string[0], "token", null, 5000, (s, l, n, e) => { }, null));

            var logged = new List<string>();
            // An unsupported parameter makes the call throw with the server's diagnostic in the
            // message. The logger delegate receives the method name "FhirServiceSearchCore"
            // exactly once.
            var error = Assert.ThrowsAny<Exception>(() => FhirManagerClass.FhirServiceSearchCore(server.Url, typeof(Patient), new[] { "nome=ROSSI" }, "token", null, 5000, (s, l, n, e) => logged.Add(n), null));
            Assert.Contains("Parametro di ricerca non supportato: nome", error.Message);
            Assert.Equal(new[] { "FhirServiceSearchCore" }, logged);
        }

        [Fact]
        public void Read_ByLocationAndMissingId()
        {
            manager.SendBundle(Transaction(NewFhirPatient("RSSMRA80A01H501U", "M1", "DOC")));

            // Read accepts a location relative to the server as well as an absolute one beginning
            // with the server URL.
            Assert.Equal("RSSMRA80A01H501U", ((Patient)manager.Read<Patient>("Patient/1")).Identifier[0].Value);
            Assert.Equal("1", manager.Read<Patient>(server.Url + "Patient/1").Id);
            // A missing id does not throw: Read returns an OperationOutcome whose single issue
            // holds the diagnostic text.
            var missing = Assert.IsType<OperationOutcome>(manager.Read<Patient>("Patient/99"));
            Assert.Equal("Risorsa Patient/99 non trovata", missing.Issue.Single().Diagnostics);
        }

        [Fact]
        public void XmlSerializeAndDeserialize_RoundTrip()
        {
            var patient = NewFhirPatient("RSSMRA80A01H501U", "M1", "DOC");
            patient.Gender = AdministrativeGender.Male;
            // The serializer writes elements in FHIR order with the namespace on the root, so the
            // fiscal-code identifier comes first in the output.
            string xml = FhirManagerClass.FhirXmlSerialize(patient);
            Assert.StartsWith("<Patient xmlns=\"http://hl7.org/fhir\"><identifier><system value=\"urn:oid:2.16.840.1.113883.2.9.4.3.2\" />", xml);

            var back = (Patient)FhirManagerClass.FhirXmlDeserialize(xml);
            Assert.Equal(new[] { "RSSMRA80A01H501U", "M1" }, back.Identifier.Select(i => i.Value));
            Assert.Equal("MARIO", back.Name.Single().Given.Single());
            Assert.Equal(AdministrativeGender.Male, back.Gender);
            Assert.Equal("DOC", back.GeneralPractitioner.Single().Identifier.Value);
            // An unknown gender code makes parsing fail with FormatException rather than be kept
            // as text.
            Assert.Throws<FormatException>(() => FhirManagerClass.FhirXmlDeserialize("<Patient xmlns=\"http://hl7.org/fhir\"><gender value=\"x\"/></Patient>"));
        }

        [Fact]
        public void RequestAndResponse_AreLoggedWithTheAuthorizationMasked()
        {
            // "segreto" is the token passed. The assertions below show it is masked in the logged
            // Authorization header and that its Base64 form never appears.
            FhirManagerClass.FhirServiceSearchCore(server.Url, typeof(Patient), new[] { "identifier=X" }, "segreto", null, 5000, (s, l, n, e) => { }, (text, file, overwrite) => logFiles.Add(file + "|" + text));

            // File names come from LogCommon with "Search" plus the resource type; the appended
            // "|" stops the prefix match at the end of the file name.
            var request = logFiles.Single(f => f.StartsWith(LogCommon.GetRequestFilename("SearchPatient", ".xml") + "|"));
            Assert.Contains("GET " + server.Url + "Patient?identifier=X", request);
            Assert.Contains("Authorization: ***", request);
            Assert.DoesNotContain(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("segreto")), request);
            Assert.Contains("<Bundle xmlns=\"http://hl7.org/fhir\"><type value=\"searchset\" />", logFiles.Single(f => f.StartsWith(LogCommon.GetResponseFilename("SearchPatient", ".xml") + "|")));
        }
    }
}
