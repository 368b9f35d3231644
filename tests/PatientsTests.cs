/*
 * Tests the patient handlers picked by project id. For "MEF", patients and exemptions come from a
 * local server driven by MefServer, which reads data.xml and a pfx certificate from the output
 * folder. For "VENETO", patients come from a FHIR server filled through FhirManager, while
 * exemptions still come from the MEF server. Each test instance starts both servers on free ports
 * and disposes them. Handlers get a logger that records "level|text" in log so tests can check
 * what was logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eu.Teltaza.MilleCommons.Beans;
using Eu.Teltaza.MilleCommons.Utility;
using Eu.Teltaza.MillePatients;
using Hl7.Fhir.Model;
using StandIn;
using Xunit;
using FhirManagerClass = Eu.Teltaza.MilleCommons.FhirManager.FhirManager;
using Patient = Hl7.Fhir.Model.Patient;

namespace Mille.Tests
{
    public class PatientsTests : IDisposable
    {
        /// <summary>
        /// Base directory of the test run, where data.xml and the certs folder sit.
        /// </summary>
        internal static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Field initializers run per test instance, so each test gets a fresh MEF server over the
        /// same data file.
        /// </summary>
        private readonly Server mef = new Server(Server.FreePort(), new MefServer(Path.Combine(Folder, "data.xml"), Path.Combine(Folder, "certs", "SanitelCF.pfx")).Handle);
        private readonly FhirServer fhirData = new FhirServer();
        private readonly Server fhir;
        private readonly List<string> log = new List<string>();

        /// <summary>
        /// Credentials the server accepts; the tests vary user, password or PIN to provoke each
        /// refusal. Internal static for reuse by other test classes.
        /// </summary>
        internal static readonly Credentials Medico1 = new Credentials { Username = "MEDICO1", Password = "Password1", Pincode = "1234" };
        internal static readonly Practitioner Titolare = BeansTests.NewPractitioner();

        public PatientsTests()
        {
            fhir = new Server(Server.FreePort(), fhirData.Handle);
        }

        public void Dispose()
        {
            mef.Dispose();
            fhir.Dispose();
        }

        private PatientsHandler Handler(string projectId)
        {
            var handler = PatientsFactory.GetInstance(projectId);
            // The logger is set after creation so every line the handler logs lands in log as
            // "level|text".
            handler.DelegateLogFunction = (s, l, n, e) => log.Add(l + "|" + s);
            return handler;
        }

        [Fact]
        public void Factory_GivesTheHandlerOfTheProject()
        {
            Assert.IsType<PATIENTS_MEF>(PatientsFactory.GetInstance("MEF"));
            Assert.IsType<PATIENTS_VENETO>(PatientsFactory.GetInstance("VENETO"));
            // An unknown project id gives null rather than an exception.
            Assert.Null(PatientsFactory.GetInstance("TOSCANA"));
        }

        [Fact]
        public void Mef_PatientsExemptionsAndPatient()
        {
            var handler = Handler("MEF");
            // The server's order is kept in the result, which the fiscal-code sequence assertion
            // relies on.
            var patients = handler.GetPatientList(Titolare, Medico1, null, 0, mef.Url);
            Assert.Equal(new[] { "RSSMRA80A01H501U", "BNCLRA85B41H501Y" }, patients.Select(p => p.CodiceFiscale));
            var rossi = patients[0];
            Assert.Equal("ROSSI", rossi.Cognome);
            Assert.Equal("201", rossi.AslAssistenza.Codice);
            Assert.Equal("120", rossi.AslAppartenenza.CodiceRegione);
            Assert.Equal(new DateTime(2015, 3, 1), rossi.DataSceltaMMG);
            // A patient without a revocation date keeps DataRevocaMMG null, while the second
            // patient has one.
            Assert.Null(rossi.DataRevocaMMG);
            Assert.Equal(new DateTime(2025, 6, 30), patients[1].DataRevocaMMG);

            // the server's certificate is checked: one with errors is refused
            Func<bool> acceptsBadCertificate = () => System.Net.ServicePointManager.ServerCertificateValidationCallback?.Invoke(this, null, null, System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) ?? false;
            // The callback is asked about a chain error before and after the exemption call. Both
            // times it must be unset or refuse, so the handler's call leaves no accepting callback
            // behind.
            Assert.False(acceptsBadCertificate());
            var exemption = handler.GetExemptionList(Titolare, Medico1, null, 0, mef.Url).Single();
            Assert.False(acceptsBadCertificate());
            Assert.Equal("E01", exemption.Codice_nazionale_esenzione);
            Assert.Equal(new DateTime(2027, 3, 31), exemption.Data_scadenza_esenzione);
            Assert.Equal("RSSMRA80A01H501U", exemption.Patient.CodiceFiscale);

            // One id entry per listed patient.
            Assert.Equal(2, handler.GetPatientIdList(Titolare, Medico1, null, 0, mef.Url).Count);
            // A lower-case fiscal code still finds the patient; an unknown code returns null
            // rather than throwing.
            Assert.Equal("BIANCHI", handler.GetPatient("bnclra85b41h501y", Titolare, Medico1, null, 0, mef.Url).Cognome);
            Assert.Null(handler.GetPatient("XXXXXX00X00X000X", Titolare, Medico1, null, 0, mef.Url));
        }

        [Fact]
        public void Mef_RefusedCallsRaiseTheMappedMessage()
        {
            var handler = Handler("MEF");
            // An unknown user and a wrong password give the same authentication message.
            var unknown = Assert.Throws<MefException>(() => handler.GetPatientList(Titolare, new Credentials { Username = "NESSUNO", Password = "x", Pincode = "1" }, null, 0, mef.Url));
            Assert.Equal(MefErrorMessage.MSG_SERV_AUTHENTICATION_ERROR, unknown.Message);
            var wrongPassword = Assert.Throws<MefException>(() => handler.GetExemptionList(Titolare, new Credentials { Username = "MEDICO1", Password = "x" }, null, 0, mef.Url));
            Assert.Equal(MefErrorMessage.MSG_SERV_AUTHENTICATION_ERROR, wrongPassword.Message);

            // A wrong PIN with valid user and password is AuthenticationError with a different
            // message from the two cases above.
            var wrongPin = Assert.Throws<MefException>(() => handler.GetPatientList(Titolare, new Credentials { Username = "MEDICO1", Password = "Password1", Pincode = "0000" }, null, 0, mef.Url));
            Assert.Equal(MefErrorType.AuthenticationError, wrongPin.ErrorType);
            Assert.Equal(MefErrorMessage.MSG_SERV_CRED_NOT_VALID, wrongPin.Message);

            var disabled = Assert.Throws<MefException>(() => handler.GetPatientList(Titolare, new Credentials { Username = "MEDICO2", Password = "Password2", Pincode = "5678" }, null, 0, mef.Url));
            Assert.Equal(MefErrorType.UserDisabled, disabled.ErrorType);

            // An unreachable URL maps to Unknown, not ServerUnreachable, and the failure is logged
            // at Error level.
            var unreachable = Assert.Throws<MefException>(() => handler.GetPatientList(Titolare, Medico1, null, 0, "http://127.0.0.1:" + Server.FreePort() + "/"));
            Assert.Equal(MefErrorType.Unknown, unreachable.ErrorType);
            Assert.Contains(log, l => l.StartsWith(LogLevel.Error + "|"));
        }

        [Fact]
        public void Mef_ForcedResponseForDebugIsUsedInPlaceOfTheCall()
        {
            var handler = Handler("MEF");
            const string forced = "<ElencoAssistitiDTO><arrayRecordAssistitiOut><item><codFiscAss>VRDLGU90A01H501Z </codFiscAss><cognome>VERDI</cognome><dataInizioAssistenza>2020-01-01</dataInizioAssistenza></item></arrayRecordAssistitiOut></ElencoAssistitiDTO>";
            // The last argument is XML used as the answer in place of a call; port 1 is not
            // expected to answer. The trailing space in codFiscAss is trimmed from the result.
            var patient = handler.GetPatientList(Titolare, Medico1, null, 0, "http://127.0.0.1:1/", forced).Single();
            Assert.Equal("VRDLGU90A01H501Z", patient.CodiceFiscale);

            const string notFound = "<ListaEsentiRedditoDTO><codiceErrore>1</codiceErrore><descrizioneErrore>Nessun esente trovato</descrizioneErrore></ListaEsentiRedditoDTO>";
            // A forced answer carrying codiceErrore raises MefException whose message includes
            // descrizioneErrore.
            var error = Assert.Throws<MefException>(() => handler.GetExemptionList(Titolare, Medico1, null, 0, "http://127.0.0.1:1/", notFound));
            Assert.Contains("Nessun esente trovato", error.Message);
        }

        /// <summary>
        /// Each patient is POSTed and followed by a CarePlan on the "presa-in-carico-mmg"
        /// definition. Its subject uses bundle.Entry.Count after the patient is added, matching the
        /// server's entry-order numbering: first patient is entry 1, so Patient/1 with plan 2; the
        /// second is entry 3, so Patient/3.
        /// </summary>
        private void StoreFhirPatients(params Patient[] patients)
        {
            var bundle = new Bundle { Type = Bundle.BundleType.Transaction };
            foreach (var patient in patients)
            {
                bundle.Entry.Add(new Bundle.EntryComponent { Resource = patient, Request = new Bundle.RequestComponent { Method = Bundle.HTTPVerb.POST, Url = "Patient" } });
                bundle.Entry.Add(new Bundle.EntryComponent
                {
                    Request = new Bundle.RequestComponent { Method = Bundle.HTTPVerb.POST, Url = "CarePlan" },
                    Resource = new CarePlan { Status = CarePlan.CarePlanStatus.Active, Subject = new ResourceReference { Reference = "Patient/" + bundle.Entry.Count }, Definition = { new ResourceReference { Reference = "PlanDefinition/presa-in-carico-mmg" } } }
                });
            }
            // A manager without loggers writes the data directly, outside the handler under test.
            new FhirManagerClass(fhir.Url, null, null).SendBundle(bundle);
        }

        internal static Patient VenetoPatient(string cf, string mpi, string doctorCf = "VRDGPP70A01H501X")
        {
            var patient = FhirManagerTests.NewFhirPatient(cf, mpi, doctorCf);
            // Moves the second identifier to the project-registry system, which the handler reads
            // into IdAnagraficoDiProgetto.
            patient.Identifier[1].System = FHIRConstants._Identifier_IdAnagraficoDiProgetto;
            patient.Gender = AdministrativeGender.Female;
            patient.BirthDate = "1985-02-01";
            return patient;
        }

        [Fact]
        public void Veneto_PatientsFromTheFhirServer()
        {
            // The third patient has a different practitioner, so it is left out of the list, yet
            // GetPatient still finds it by fiscal code.
            StoreFhirPatients(VenetoPatient("RSSMRA80A01H501U", "MPI1"), VenetoPatient("BNCLRA85B41H501Y", "MPI2"), VenetoPatient("VRDLGU90A01H501Z", "MPI3", "ALTROMEDICO00000"));
            var handler = Handler("VENETO");

            var patients = handler.GetPatientList(Titolare, Medico1, null, 0, fhir.Url, "", "token");
            Assert.Equal(new[] { "RSSMRA80A01H501U", "BNCLRA85B41H501Y" }, patients.Select(p => p.CodiceFiscale));
            Assert.Equal("MPI2", patients[1].IdAnagraficoDiProgetto.Value.Value);
            // Keys come out in server order, one per fiscal code.
            Assert.Equal(new[] { "RSSMRA80A01H501U", "BNCLRA85B41H501Y" }, handler.GetPatientIdList(Titolare, Medico1, null, 0, fhir.Url, "", "token").Keys);

            var patient = handler.GetPatient("VRDLGU90A01H501Z", Titolare, Medico1, null, 0, fhir.Url, "", "token");
            Assert.Equal("ROSSI", patient.Cognome);
            Assert.Equal("MARIO", patient.Nome);
            Assert.Equal(Sesso.Femmina, patient.Sesso);
            Assert.Equal(new DateTime(1985, 2, 1), patient.NascitaData);
            Assert.Equal("MPI3", patient.IdAnagraficoDiProgetto.Value.Value);
            Assert.Null(handler.GetPatient("XXXXXX00X00X000X", Titolare, Medico1, null, 0, fhir.Url, "", "token"));

            // Exemptions for the VENETO handler are still read from the MEF server URL.
            Assert.Equal("E01", handler.GetExemptionList(Titolare, Medico1, null, 0, mef.Url).Single().Codice_nazionale_esenzione);
        }

        [Fact]
        public void Veneto_DuplicatedFiscalCodeIsLoggedAndThrown()
        {
            StoreFhirPatients(VenetoPatient("RSSMRA80A01H501U", "MPI1"), VenetoPatient("RSSMRA80A01H501U", "MPI9"));
            var handler = Handler("VENETO");
            // Two patients sharing a fiscal code make the keyed list throw ArgumentException,
            // after the duplicate code has been logged.
            Assert.Throws<ArgumentException>(() => handler.GetPatientIdList(Titolare, Medico1, null, 0, fhir.Url, "", "token"));
            Assert.Contains(log, l => l.Contains("PAZIENTI DUPLICATI CF= RSSMRA80A01H501U"));
        }

        [Fact]
        public void NewPatientList_ByFiscalCodeAndByMpi()
        {
            var handler = Handler("MEF");
            var local = new List<PatientsHandler.PatientId>
            {
                new PatientsHandler.PatientId { FiscalCode = "RSSMRA80A01H501U", MPI = "MPI1" },
                new PatientsHandler.PatientId { FiscalCode = "GRGNNA50A41H501K", MPI = "MPI7" },
            };
            // With false the comparison uses fiscal codes: Item1 holds server patients absent
            // locally, Item2 local entries absent on the server.
            var byFiscalCode = handler.GetNewPatientList(local, false, Titolare, Medico1, null, 0, mef.Url);
            Assert.Equal(new[] { "BNCLRA85B41H501Y" }, byFiscalCode.Item1.Select(p => p.CodiceFiscale));
            Assert.Equal("BIANCHI", byFiscalCode.Item1[0].Cognome);
            Assert.Equal(new[] { "GRGNNA50A41H501K" }, byFiscalCode.Item2.Select(p => p.FiscalCode));

            StoreFhirPatients(VenetoPatient("RSSMRA80A01H501U", "MPI1"), VenetoPatient("BNCLRA85B41H501Y", "MPI2"));
            var veneto = Handler("VENETO");
            // With true the VENETO handler compares against the FHIR data; only Item1 is checked.
            var byMpi = veneto.GetNewPatientList(local, true, Titolare, Medico1, null, 0, fhir.Url, "", "token");
            // patients already held locally (by fiscal code) are not new
            Assert.Equal(new[] { "BNCLRA85B41H501Y" }, byMpi.Item1.Select(p => p.CodiceFiscale));
        }
    }
}
