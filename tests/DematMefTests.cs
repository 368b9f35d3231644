/*
 * Drives DEMAT_MEF end to end through the IDemat interface, against an in-process HTTP server that
 * answers sends and cancellations. The server is built from the data and certificate in the
 * patients test folder. Every test goes through the Main helper, which points all send and cancel
 * URLs at that server, wires the log delegates, calls Init with the current doctor and then Main
 * with a PrescriptionDemat, and keeps only the ResponseMetadata. Cancellations take the same path
 * with IsCancellation set, so a send must come first to get the NRE or NRBE to cancel. xUnit makes
 * a new instance for each test, so each test starts its own server and Dispose closes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using Eu.Teltaza.MilleCommons.Beans;
using Eu.Teltaza.MilleDemat;
using StandIn;
using Xunit;

namespace Mille.Tests
{
    /// <summary> DEMAT_MEF through IDemat, Init and Main, as the example (the host) calls it, against the stand-in MEF services </summary>
    public class DematMefTests : IDisposable
    {
        /// <summary>
        /// Listens on a port that was free at construction; its handler is built from data.xml and
        /// SanitelCF.pfx under the patients test folder.
        /// </summary>
        private readonly Server mef = new Server(Server.FreePort(), new MefServer(Path.Combine(PatientsTests.Folder, "data.xml"), Path.Combine(PatientsTests.Folder, "certs", "SanitelCF.pfx")).Handle);
        /// <summary>
        /// Filled through the plug-in's log delegate as level|text; it starts empty for each test
        /// instance.
        /// </summary>
        private readonly List<string> log = new List<string>();

        public void Dispose() => mef.Dispose();

        /// <summary> A plug-in whose login is asked for and refused </summary>
        private class LoginRefusedMef : DEMAT_MEF
        {
            /// <summary>
            /// Forcing the login request makes Main reach the overridden Login, which refuses. The
            /// test then expects a Printed prescription whose Info begins with the notify message.
            /// </summary>
            protected override bool IsLoginRequested() => true;

            protected override bool Login(out string notifyMessage, out string internalMessage)
            {
                notifyMessage = "accesso rifiutato";
                internalMessage = "credenziali non valide";
                return false;
            }
        }

        /// <summary>
        /// Each null argument falls back to a default: the local server URL, new metadata, Medico1
        /// credentials or a new DEMAT_MEF. DataSetVersion is always set to 2.1 before sending,
        /// which lets tests see when a path lowers it to 1.1.
        /// </summary>
        private ResponseMetadata Main(PrescriptionData prescription, PrescriptionMetadata metadata = null, Credentials credentials = null, string url = null, bool withPatient = true, IDemat demat = null)
        {
            var doctor = PatientsTests.Titolare;
            url = url ?? mef.Url;
            metadata = metadata ?? new PrescriptionMetadata();
            metadata.DataSetVersion = "2.1";
            // All four test URLs are set to one address, so SSN and non-SSN sends and
            // cancellations all reach the same server. Pointing the URL at a closed port simulates
            // an outage.
            metadata.OPZIONE_MEF_urltest_invio_demat = metadata.OPZIONE_MEF_urltest_invio_demat_non_ssn = metadata.OPZIONE_MEF_urltest_annulla_demat = metadata.OPZIONE_MEF_urltest_annulla_demat_non_ssn = url;

            demat = demat ?? new DEMAT_MEF();
            demat.DelegateLogFunction = (s, l, n, e) => log.Add(l + "|" + s);
            // File logging is thrown away.
            demat.DelegateLogFileFunction = (s, f, o) => { };
            // Init must come before Main, and it receives the current doctor under the
            // utenteCorrente key.
            demat.Init("MEF", new Dictionary<string, object> { { "utenteCorrente", doctor } });
            // withPatient false leaves Paziente null, which makes Main throw, as the last test
            // expects.
            return demat.Main(new PrescriptionDemat
            {
                Actors = new Actors { Paziente = withPatient ? BeansTests.NewPatient() : null, UtenteCorrente = doctor, TitolareAssistito = doctor, FirmatarioRicetta = doctor, IntestatarioRicetta = doctor, CredenzialiPerDemat = credentials ?? PatientsTests.Medico1 },
                PrescriptionMetadata = metadata,
                PrescriptionData = prescription,
            }).ResponseMetadata;
        }

        /// <summary>
        /// A null NRE selects a non-SSN cancellation: the prescription is built as non-SSN,
        /// ConcessoSSN is NO and only the NRBE identifies it. Otherwise ConcessoSSN is SI and the
        /// NRE is used.
        /// </summary>
        private ResponseMetadata Cancel(string nre, string nrbe) =>
            Main(BeansTests.NewPrescription(nre != null), new PrescriptionMetadata { IsCancellation = true, ConcessoSSN = nre != null ? "SI" : "NO", NreForCancellation = nre, NrbeForCancellation = nrbe });

        [Fact]
        public void SendAndCancel_SsnPrescription()
        {
            var sent = Main(BeansTests.NewPrescription());
            Assert.Equal(ServerResponseStatusType.DONE, sent.ServerResponseStatusType);
            Assert.Equal(PrescriptionStatus.Sent, sent.Status);
            // The returned NRE is 1200A followed by ten digits, and the authentication code has
            // six digits. The print stream is XML whose type is pdf and whose value holds the
            // document.
            Assert.Matches("^1200A[0-9]{10}$", sent.ReturnedNre);
            Assert.Matches("^[0-9]{6}$", sent.ReturnedAuthenticationCode);
            Assert.Equal("pdf", (string)XElement.Parse(sent.XmlPrintStream).Element("type"));
            Assert.StartsWith("JVBER", (string)XElement.Parse(sent.XmlPrintStream).Element("value"));

            Assert.Equal("CANCELLATA CON SUCCESSO", Cancel(sent.ReturnedNre, null).Note);
            // Cancelling the same NRE a second time is reported as already cancelled and leaves
            // the status Printed. An unknown NRE brings back the server's E010 message in Info.
            var again = Cancel(sent.ReturnedNre, null);
            Assert.Contains("già annullata", again.Info);
            Assert.Equal(PrescriptionStatus.Printed, again.Status);
            Assert.Contains("E010 Ricetta 1200A9999999999 inesistente", Cancel("1200A9999999999", null).Info);
        }

        [Fact]
        public void SendAndCancel_NonSsnPrescription()
        {
            var prescription = BeansTests.NewPrescription(false);
            // A zero quantity on the first drug makes the server return W001, so the send ends as
            // DONE_WARNING instead of DONE.
            prescription.Impegnativa.Farmaci[0].Quantita_da_riga_impegnativa = 0;
            var sent = Main(prescription);
            Assert.Equal(ServerResponseStatusType.DONE_WARNING, sent.ServerResponseStatusType);
            Assert.Contains("W001 Quantità non indicata per 012745093", sent.Info);
            Assert.Matches("^1900B[0-9]{10}$", sent.ReturnedNrbe);
            Assert.Matches("^[0-9]{6}$", sent.ReturnedPinNrbe);
            // A non-SSN send returns an NRBE and its PIN, and the NRE is empty rather than null.
            Assert.Equal(string.Empty, sent.ReturnedNre);

            Assert.Equal("CANCELLATA CON SUCCESSO", Cancel(null, sent.ReturnedNrbe).Note);
        }

        [Fact]
        public void ServerDownAndTimeout_SuspendWithTheConnectionErrorChoice()
        {
            // A port found free but never opened acts as a down server. The send is suspended with
            // the connection-error choice, and Info lists the prescription content.
            var down = Main(BeansTests.NewPrescription(), url: "http://127.0.0.1:" + Server.FreePort() + "/");
            Assert.Equal(ServerResponseStatusType.QI40_SERVER_OUT, down.ServerResponseStatusType);
            Assert.Equal(PrescriptionStatus.Suspended, down.Status);
            Assert.Equal(AsyncQueueManagementChoiceType.Option_Connection_Error_Suspend_Prescription, down.SuspensionChoiceType);
            Assert.Equal("AsyncConnectionError", down.SuspensionType);
            Assert.Contains("EMOCROMO", down.Info);

            // This server waits three seconds before answering, which outlasts the non-SSN timeout
            // option set to 1 below, so the plug-in gives up with TIMEOUT_ERROR and suspends.
            using (var slow = new Server(Server.FreePort(), (HttpListenerRequest r, string b, out string t, out string a) => { Thread.Sleep(3000); t = "text/plain"; a = ""; return 200; }))
            {
                var late = Main(BeansTests.NewPrescription(false), new PrescriptionMetadata { OPZIONE_demat_nonssn_timeout = "1" }, url: slow.Url);
                Assert.Equal(ServerResponseStatusType.TIMEOUT_ERROR, late.ServerResponseStatusType);
                Assert.Equal(PrescriptionStatus.Suspended, late.Status);
            }
        }

        [Fact]
        public void RefusedCredentialsAndNothingToSend_ArePrintedRed()
        {
            // With a wrong password the plug-in falls back to a synchronous red print. This shows
            // as SuspensionType SyncRedDevice and DataSetVersion lowered from 2.1 to 1.1.
            var refused = Main(BeansTests.NewPrescription(), credentials: new Credentials { Username = "MEDICO1", Password = "sbagliata", Pincode = "1234" });
            Assert.Equal("1.1", refused.DataSetVersion);
            Assert.Equal("SyncRedDevice", refused.SuspensionType);
            Assert.Contains(DematMefMessage.MSG_SERV_CRED_NOT_VALID, refused.Info);

            // MEDICO2 is known to the server but disabled.
            var disabled = Main(BeansTests.NewPrescription(), credentials: new Credentials { Username = "MEDICO2", Password = "Password2", Pincode = "5678" });
            Assert.Contains(DematMefMessage.MSG_SERV_USER_DISABLED, disabled.Info);

            var empty = BeansTests.NewPrescription();
            // With no exams or drugs there is nothing to send. The result is RedNotAllowed,
            // version 1.1 and no NRE.
            empty.Impegnativa.Accertamenti.Clear();
            empty.Impegnativa.Farmaci.Clear();
            var notAllowed = Main(empty);
            Assert.Equal("RedNotAllowed", notAllowed.SuspensionType);
            Assert.Equal("1.1", notAllowed.DataSetVersion);
            Assert.Null(notAllowed.ReturnedNre);

            // The right username and password with a wrong PIN gets past login, but the server
            // rejects the prescription. The result is REJECTED, the rejection choice and an Info
            // naming the patient and the content.
            var wrongPin = Main(BeansTests.NewPrescription(), credentials: new Credentials { Username = "MEDICO1", Password = "Password1", Pincode = "0000" });
            Assert.Equal(ServerResponseStatusType.REJECTED, wrongPin.ServerResponseStatusType);
            Assert.Equal(AsyncQueueManagementChoiceType.Option_Rejection, wrongPin.SuspensionChoiceType);
            Assert.Contains("rifiutato l'impegnativa, relativa all'assistito Mario ROSSI contenente:", wrongPin.Info);

            // Here the subclass refuses Login before anything is sent, so the prescription stays
            // Printed with no NRE.
            var loginRefused = Main(BeansTests.NewPrescription(), demat: new LoginRefusedMef());
            Assert.Equal(PrescriptionStatus.Printed, loginRefused.Status);
            Assert.StartsWith("INVIO FALLITO: accesso rifiutato.", loginRefused.Info);
            Assert.Null(loginRefused.ReturnedNre);
        }

        [Fact]
        public void NoPatient_MainThrowsThePatientMessage()
        {
            // Without a patient, Main throws a plain Exception instead of returning metadata.
            var error = Assert.Throws<Exception>(() => Main(BeansTests.NewPrescription(), withPatient: false));
            Assert.StartsWith("Impossibile recuperare il paziente", error.Message);
        }
    }
}
