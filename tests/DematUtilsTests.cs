/*
 * Checks the static DematUtils helpers that fill a ResponseMetadata for each outcome of a
 * dispatch. It also covers reading the SISS progressive number from each response shape and the
 * Sardegna IUP lookup, including its failure path. The dispatch helpers log through the static
 * DelegateLogFunction, which the first test sets. That value is shared with every later DematUtils
 * caller in the same process.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Eu.Teltaza.MilleCommons.Beans;
using Eu.Teltaza.MilleDemat.Utility;
using Xunit;

namespace Mille.Tests
{
    public class DematUtilsTests
    {
        [Fact]
        public void Dispatches_SetStatusInfoAndVersion()
        {
            var logged = new List<string>();
            // Each entry joins level, logger name and message with colons, so the assertion can
            // check the level and logger an abort used.
            DematUtils.DelegateLogFunction = (s, l, n, e) => logged.Add(l + ":" + n + ":" + s);

            var aborted = new ResponseMetadata { DataSetVersion = "2.0" };
            DematUtils.AbortDispatch(aborted, "Send", "server giù", "timeout");
            Assert.Equal(PrescriptionStatus.Printed, aborted.Status);
            // An aborted send resets the status to Printed, replaces DataSetVersion with 0.0 and
            // puts INVIO FALLITO before the notify message. The internal message goes to the error
            // log under the given name.
            Assert.Equal("0.0", aborted.DataSetVersion);
            Assert.Contains("INVIO FALLITO: server giù.", aborted.Info);
            Assert.Contains("Error:Send:timeout", logged);

            var cancelAborted = new ResponseMetadata { DataSetVersion = "2.0" };
            DematUtils.AbortCancellation(cancelAborted, "Cancel", "rifiutata", "nre sconosciuto");
            Assert.Equal(PrescriptionStatus.Printed, cancelAborted.Status);
            // Unlike an aborted send, an aborted cancellation keeps the DataSetVersion it had.
            Assert.Equal("2.0", cancelAborted.DataSetVersion);
            Assert.StartsWith("CANCELLAZIONE ANNULLATA: rifiutata.", cancelAborted.Info);

            var deleted = new ResponseMetadata();
            DematUtils.DeleteDispatch(deleted, "Delete", "annullata", "annullata dall'utente");
            Assert.Equal(PrescriptionStatus.Deleted, deleted.Status);
            // A delete puts the internal message upper-cased into Note and also at the start of
            // Info. A null internal message still sets the status to Deleted.
            Assert.Equal("ANNULLATA DALL'UTENTE", deleted.Note);
            Assert.StartsWith("annullata dall'utente", deleted.Info);
            var deletedWithoutMessage = new ResponseMetadata();
            DematUtils.DeleteDispatch(deletedWithoutMessage, "Delete", "annullata", null);
            Assert.Equal(PrescriptionStatus.Deleted, deletedWithoutMessage.Status);

            var warned = new ResponseMetadata { Status = PrescriptionStatus.Sent, Info = "prima" + Environment.NewLine };
            DematUtils.WarningDispatch(warned, "Warn", "avviso", "con avvisi");
            Assert.Equal(PrescriptionStatus.Sent, warned.Status);
            // A warning leaves the status as it was and appends the internal message plus a
            // newline to the existing Info.
            Assert.Equal("prima" + Environment.NewLine + "con avvisi" + Environment.NewLine, warned.Info);

            var suspended = new ResponseMetadata { Info = "vecchia" };
            DematUtils.SuspendPrescription(suspended, AsyncQueueManagementChoiceType.Option_Rejection, "AsyncConnectionError", "messaggio", "per utente", "forzare");
            Assert.Equal(PrescriptionStatus.Suspended, suspended.Status);
            Assert.Equal(AsyncQueueManagementChoiceType.Option_Rejection, suspended.SuspensionChoiceType);
            Assert.Equal("AsyncConnectionError", suspended.SuspensionType);
            Assert.Equal("forzare", suspended.SuspensionReasonsToForcePrescription);
            // Suspending replaces Info rather than appending to it: the old text is gone, and the
            // new line holds the choice name and the user message but not the message argument.
            Assert.Equal("SOSPESA: Option_Rejection - per utente" + Environment.NewLine, suspended.Info);
        }

        /// <summary>
        /// Returns the root element, because the helper under test searches below the node it is
        /// given.
        /// </summary>
        private static XmlNode Node(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        [Fact]
        public void SissProgressivo_FromEachKindOfResponse()
        {
            // The number is read from whichever of the three response elements is present. A
            // response with none of them returns the default passed as the second argument.
            Assert.Equal("3", DematUtils.SISS_recuperaProgressivoDaResponse(Node("<r><rispostaRicettaPrescrittore><progressivoPrescrizione>3</progressivoPrescrizione></rispostaRicettaPrescrittore></r>"), "0"));
            Assert.Equal("4", DematUtils.SISS_recuperaProgressivoDaResponse(Node("<r><rispostaRicetta><pinNrbe>1</pinNrbe><progressivoPrescrizione>4</progressivoPrescrizione></rispostaRicetta></r>"), "0"));
            Assert.Equal("5", DematUtils.SISS_recuperaProgressivoDaResponse(Node("<r><esitoNegativo><progressivoPrescrizione>5</progressivoPrescrizione></esitoNegativo></r>"), "0"));
            Assert.Equal("0", DematUtils.SISS_recuperaProgressivoDaResponse(Node("<r><altro/></r>"), "0"));
        }

        private class Sardegna : iPdsSardegna
        {
            /// <summary>
            /// Returns a prefixed copy of the code, or throws for KO so the error path can be
            /// exercised.
            /// </summary>
            public string GetIUD(string cur) => cur == "KO" ? throw new InvalidOperationException("servizio giù") : "IUP-" + cur;
        }

        [Fact]
        public void SardegnaIup_AnsweredAndThrown()
        {
            var logged = new List<string>();
            LogExFunction log = (s, l, n, e) => logged.Add(s);

            Assert.Equal("IUP-CUR1", DematUtils.SARDEGNA_GetIupForRedPrescription(new Sardegna(), "CUR1", out var notify, out var internalMessage, log));
            Assert.Equal(string.Empty, internalMessage);

            // When the lookup throws, the IUP is empty, the internal message carries the exception
            // text, and a single entry with an errore prefix is logged.
            Assert.Equal(string.Empty, DematUtils.SARDEGNA_GetIupForRedPrescription(new Sardegna(), "KO", out notify, out internalMessage, log));
            Assert.Equal("Fallito recupero IUP per rossa (servizio giù)", internalMessage);
            Assert.Equal(new[] { "errore: servizio giù" }, logged);
        }
    }
}
