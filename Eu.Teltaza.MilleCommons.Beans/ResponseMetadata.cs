/*
 * Collects the values that describe a server response: the prescription status, returned
 * identifiers and codes, suspension details, flags for actions the client is asked to take, and
 * the raw request and response text. Every member is a mutable auto-property with no logic.
 */
using System;
using System.Collections.Generic;

namespace Eu.Teltaza.MilleCommons.Beans
{
    public class ResponseMetadata : IResponseMetadata
    {
        public string DataSetVersion { get; set; }
        public PrescriptionStatus Status { get; set; }
        /// <summary>
        /// Starts as null, so GetParameter or AddParameter from GenericExtensionMethods throws
        /// until a dictionary is assigned.
        /// </summary>
        public Dictionary<string, string> RegionalParameters { get; set; }
        public ServerResponseStatusType ServerResponseStatusType { get; set; }
        /// <summary>
        /// Holds DateTime.MinValue when never assigned.
        /// </summary>
        public DateTime TimeLast { get; set; }
        public string ReturnedNre { get; set; }
        public string ReturnedNrbe { get; set; }
        public string ReturnedPinNrbe { get; set; }
        public string ReturnedAuthenticationCode { get; set; }
        public string NotUsedNreForDemat { get; set; }
        public string AssignedIup { get; set; }
        public string XmlPrintStream { get; set; }
        public string Note { get; set; }
        public string Info { get; set; }
        public string DispReg { get; set; }
        public string SuspensionType { get; set; }
        public string SuspensionMessage { get; set; }
        public string SuspensionReasonsToForcePrescription { get; set; }
        public AsyncQueueManagementChoiceType SuspensionChoiceType { get; set; }
        /// <summary>
        /// These RequestedAction flags are independent booleans, all false by default, so more than
        /// one can be set at once.
        /// </summary>
        public bool RequestedActionLockCredentials { get; set; }
        public bool RequestedActionEmptyCredentials { get; set; }
        public bool RequestedActionEmptyPin { get; set; }
        public bool RequestedActionAbortImpegnativa { get; set; }
        public bool RequestedActionRelogin { get; set; }
        public string SentRequestMessage { get; set; }
        public string ReceivedResponseMessage { get; set; }
        public string ReturnedIdentificativoUnivoco { get; set; }
        public string concessoSsn { get; set; }
    }
}
