/*
 * Records the outcome of a prescription dispatch on a ResponseMetadata object and passes log
 * output to delegates that the host application assigns. The public abort, delete, warning,
 * cancellation-abort and suspension helpers each build message text and then call UpdateRow.
 * UpdateRow sets the status, appends one line to Info, sets the dataset version and stamps
 * TimeLast. Logging does nothing until the delegate properties are assigned. Two more helpers read
 * a progressive number from a SISS XML response and fetch an IUP from a Sardegna service instance.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Eu.Teltaza.MilleCommons.Beans;
using System.Xml;

namespace Eu.Teltaza.MilleDemat.Utility
{
    public static class DematUtils
    {
        /// <summary>
        /// Stays null until the host assigns it, and while it is null every Log call is a no-op.
        /// </summary>
        public static LogExFunction DelegateLogFunction { get; set; }

        public static LogFileFunction DelegateLogFileFunction { get; set; }

        /// <summary>
        /// Funzione di comodo per chiamare la funzione di log dell'applicativo
        /// </summary>
        private static void Log(string logString, LogLevel logLevel, string loggerName = "", Exception ex = null)
        {
            DelegateLogFunction?.Invoke(logString, logLevel, loggerName, ex);
        }

        private static void LogFile(string logString, string relFileName, bool bOverwriteMode)
        {
            DelegateLogFileFunction?.Invoke(logString, relFileName, bOverwriteMode);
        }

        private static void LogFile(XmlDocument logXmlDocument, string relFileName, bool bOverwriteMode)
        {
            // With the null-conditional call, OuterXml is evaluated only when the delegate is set,
            // so a null document throws only in that case.
            DelegateLogFileFunction?.Invoke(logXmlDocument.OuterXml, relFileName, bOverwriteMode);
        }

        public static void DoNotify(NotifyType notifyType, string notifyMessage)
        {
        }

        /// <summary>
        /// The new Info line depends on notifyType: Warning appends rowInfo, and any other type
        /// appends notifyMessage, so one of the two texts is always dropped.
        /// </summary>
        private static void UpdateRow( ResponseMetadata responseMetadata, PrescriptionStatus rowStatus, string rowInfo, string rowDataSetVersion, NotifyType notifyType, string notifyMessage)
        {
            responseMetadata.Status = rowStatus;

            // Example: with Info "A\r\n" (on Windows), a Warning and rowInfo "x", Info becomes
            // "A\r\nx\r\n". A null Info concatenates as empty.
            if (notifyType == NotifyType.Warning)
                responseMetadata.Info = responseMetadata.Info + rowInfo + Environment.NewLine;
            else
                responseMetadata.Info = responseMetadata.Info + notifyMessage + Environment.NewLine;

            responseMetadata.DataSetVersion = rowDataSetVersion;
            // Local time, not UTC.
            responseMetadata.TimeLast = DateTime.Now;
        }

        public static void AbortCancellation(ResponseMetadata responseMetadata, string functionName, string notifyMessage, string internalMessage)
        {
            // Only this text reaches Info, because UpdateRow is called with NotifyType.Info. The
            // rowInfo built below is passed but not written.
            var notifyFinalMsg = "CANCELLAZIONE ANNULLATA: " + notifyMessage + ".";

            var rowInfo = "CANCELLAZIONE ANNULLATA: " + internalMessage + ".";

            if (!string.IsNullOrEmpty(internalMessage))
                Log(internalMessage, LogLevel.Error, functionName);

            UpdateRow(responseMetadata, PrescriptionStatus.Printed, rowInfo, responseMetadata.DataSetVersion, NotifyType.Info, notifyFinalMsg);
        }

        public static void DeleteDispatch(ResponseMetadata responseMetadata, string functionName, string notifyMessage, string internalMessage)
        {
            var notifyFinalMsg = string.Empty;

            if (!string.IsNullOrEmpty(notifyMessage))
            {
                notifyFinalMsg = "INFO: " + notifyMessage + ".";
            }

            if (!string.IsNullOrEmpty(internalMessage))
                Log(internalMessage, LogLevel.Information, functionName);

            // The note is the upper-cased internal message, or null when internalMessage is null.
            responseMetadata.Note = internalMessage?.ToUpper();

            // Because the type is Warning, Info receives internalMessage and the "INFO:" text is
            // not stored.
            UpdateRow(responseMetadata, PrescriptionStatus.Deleted, internalMessage, responseMetadata.DataSetVersion, NotifyType.Warning, notifyFinalMsg);
        }

        public static void WarningDispatch(ResponseMetadata responseMetadata, string functionName, string notifyMessage, string internalMessage)
        {
            var notifyFinalMsg = string.Empty;

            if (!string.IsNullOrEmpty(notifyMessage))
            {
                notifyFinalMsg = "INFO: " + notifyMessage + ".";
            }

            if (!string.IsNullOrEmpty(internalMessage))
                Log(internalMessage, LogLevel.Information, functionName);

            // Keeps the current status and version, so only Info and TimeLast change.
            UpdateRow(responseMetadata, responseMetadata.Status, internalMessage, responseMetadata.DataSetVersion, NotifyType.Warning, notifyFinalMsg);
        }

        /// <summary>
        /// abortDispatch
        /// </summary>
        public static void AbortDispatch(ResponseMetadata responseMetadata, string functionName, string notifyMessage, string internalMessage)
        {
            var notifyFinalMsg = "INVIO FALLITO: " + notifyMessage + "." + Environment.NewLine + "L'impegnativa verrà stampata ma non inviata.";

            if (!string.IsNullOrEmpty(internalMessage))
                Log(internalMessage, LogLevel.Error, functionName);

            // Resets the dataset version to DS00. Since the type is Info, Info receives the
            // two-line notifyFinalMsg and the "STAMPATA ROSSA" text is not stored.
            UpdateRow(responseMetadata, PrescriptionStatus.Printed, "STAMPATA ROSSA E NON INVIATA: " + internalMessage, DataSetVersionType.DS00, NotifyType.Info, notifyFinalMsg);
        }

        public static void SuspendPrescription(ResponseMetadata responseMetadata, AsyncQueueManagementChoiceType asyncQueueManagementChoiceType
            , string suspensionGenesisType, string suspensionGenesisMessage, string msgForUser, string reasonsToForceForRejectedWithQuestion)
        {

            responseMetadata.SuspensionType = suspensionGenesisType;
            responseMetadata.SuspensionMessage = suspensionGenesisMessage;
            responseMetadata.SuspensionChoiceType = asyncQueueManagementChoiceType;
            responseMetadata.SuspensionReasonsToForcePrescription = reasonsToForceForRejectedWithQuestion;

            // Clearing Info first means that after UpdateRow it holds only the single suspension
            // line.
            responseMetadata.Info = string.Empty;

            var rowInfo = GetRowInfoForSuspended(asyncQueueManagementChoiceType, msgForUser);

            UpdateRow(responseMetadata, PrescriptionStatus.Suspended, rowInfo, responseMetadata.DataSetVersion
                , NotifyType.Warning, string.Empty);
        }


        public static string GetRowInfoForSuspended(AsyncQueueManagementChoiceType asyncQueueManagementChoiceType, string msgForUser)
        {
            // The enum prints its member name, giving "SOSPESA: <member> - <msgForUser>".
            return "SOSPESA: " + asyncQueueManagementChoiceType.ToString() + " - " + msgForUser;
        }


        public static string SISS_recuperaProgressivoDaResponse(XmlNode respNode, string progressivo)
        {
            // Matching is a substring test on the inner XML, so the name may appear anywhere, even
            // in text. The path below must then exist, or InnerText is read from null.
            if (respNode.InnerXml.Contains("rispostaRicettaPrescrittore"))
            {
                // il prg in caso di OK è in progressivoPrescrizione
                progressivo = respNode.SelectSingleNode("rispostaRicettaPrescrittore/progressivoPrescrizione").InnerText;
            }

            // This test is not chained to the first one, so a pinNrbe match overwrites a value
            // found above. When nothing matches, the caller's progressivo is returned unchanged.
            if (respNode.InnerXml.Contains("pinNrbe"))
            {
                // il prg in caso di OK è in progressivoPrescrizione
                progressivo = respNode.SelectSingleNode("rispostaRicetta/progressivoPrescrizione").InnerText;
            }

            else if (respNode.InnerXml.Contains("esitoNegativo"))
            {
                progressivo = respNode.SelectSingleNode("esitoNegativo/progressivoPrescrizione").InnerText;
            }

            return progressivo;
        }

        /// <summary>
        /// Chiama il web service per ricevere l'iup (codice ISER+IUN) di una ricetta rossa
        /// </summary>
        public static string SARDEGNA_GetIupForRedPrescription(iPdsSardegna SardegnaInstance, string OpzioneSardegnaCur, out string notifyMessage, out string internalMessage, LogExFunction log)
        {
            var iup = string.Empty;
            notifyMessage = string.Empty;
            internalMessage = string.Empty;

            try
            {
                // On failure the method returns an empty string, fills internalMessage, and leaves
                // notifyMessage empty.
                iup = SardegnaInstance.GetIUD(OpzioneSardegnaCur);
            }
            catch (Exception ex)
            {
                log.Invoke($"errore: {ex.Message}", LogLevel.Error, string.Empty, ex);
                internalMessage = $"Fallito recupero IUP per rossa ({ex.Message})";
            }

            return iup;
        }
    }
}
