using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Interface for Root node of the entire network messages
    /// </summary>
    public interface IPrescriptionDemat
    {
        /// <summary>
        /// Xml's tag ACTORS.
        /// </summary>
        Actors Actors { get; set; }

        /// <summary>
        /// Xml's tag IMPORTANTPARAMETERS.
        /// </summary>
        PrescriptionMetadata PrescriptionMetadata { get; set; }

        /// <summary>
        /// Xml's tag ETICHETTA.
        /// </summary>
        PrescriptionData PrescriptionData { get; set; }
    }

    /// <summary>
    /// Str_IMPORTANTPARAMETERS or Str_PRESCRIPTIONNETWORKRESPONSE
    /// </summary>
    public interface IPrescriptionMetadata
    {
        /// <summary>
        /// Tag for cancellation node
        /// </summary>
        bool IsCancellation { get; set; }

        /// <summary>
        /// Xml's tag NREFORDEMAT.
        /// </summary>
        string NreForDemat { get; set; }

        /// <summary>
        /// Xml's tag NREFORCANCELLAZIONE.
        /// </summary>
        string NreForCancellation { get; set; }

        /// <summary>
        /// Xml's tag NRBEFORCANCELLAZIONE.
        /// </summary>
        string NrbeForCancellation { get; set; }

        /// <summary>
        /// Xml's tag PINNRBEFORCANCELLAZIONE.
        /// </summary>
        string PinNrbeForCancellation { get; set; }

        /// <summary>
        /// Xml's tag PRESCRIPTIONROWID.
        /// </summary>
        string PrescriptionRowId { get; set; }

        /// <summary>
        /// Xml's tag CONCESSOSSN.
        /// </summary>
        string ConcessoSSN { get; set; }

        /// <summary>
        /// Xml's tag STAMPAFACSIMILE.
        /// </summary>
        string StampaFacsimile { get; set; }

        /// <summary>
        /// Xml's tag DATASETVERSION.
        /// </summary>
        string DataSetVersion { get; set; }

        /// <summary>
        /// Xml's tag STATUS.
        /// </summary>
        PrescriptionStatus Status { get; set; }

        /// <summary>
        /// Xml's tag REGIONALPARAMETERS.
        /// </summary>
        Dictionary<string, string> RegionalParameters { get; set; }

        /// <summary>
        /// RegionalParameters Xml's tag OPZIONE_MEF_URLTEST_INVIO_DEMAT.
        /// </summary>
        string OPZIONE_MEF_urltest_invio_demat { get; set; }

        /// <summary>
        /// RegionalParameters Xml's tag OPZIONE_MEF_URLTEST_INVIO_DEMAT_NON_SSN.
        /// </summary>
        string OPZIONE_MEF_urltest_invio_demat_non_ssn { get; set; }

        /// <summary>
        /// RegionalParameters Xml's tag OPZIONE_MEF_URLTEST_ANNULLO_DEMAT.
        /// </summary>
        string OPZIONE_MEF_urltest_annulla_demat { get; set; }

        /// <summary>
        /// RegionalParameters Xml's tag OPZIONE_MEF_URLTEST_ANNULLO_DEMAT_NON_SSN.
        /// </summary>
        string OPZIONE_MEF_urltest_annulla_demat_non_ssn { get; set; }

        /// <summary>
        /// RegionalParameters Xml's tag OPZIONE_DEMAT_VERSIONE_PROMEMORIA.
        /// </summary>
        string OPZIONE_demat_versione_promemoria { get; set; }

        /// <summary>
        /// RegionalParameters Xml's tag OPZIONE_DEMAT_NONSSN_TIMEOUT.
        /// </summary>
        string OPZIONE_demat_nonssn_timeout { get; set; }

        /// <summary>
        /// RegionalParameters Xml's tag OPZIONE_FIRMATARIO_HA_SUOI_NRE.
        /// </summary>
        string OPZIONE_firmatario_ha_suoi_nre { get; set; }

        /// <summary>
        /// RegionalParameters Xml's tag OPZIONE_CODICE_ASL_PRE_ACCORPAMENTO.
        /// </summary>
        string OPZIONE_codice_asl_pre_accorpamento { get; set; }

        /// <summary>
        /// RegionalParameters Xml's tag LAZIO_PROTOCOLLOIMPEGNATIVA.
        /// </summary>
        string LAZIO_protocolloImpegnativa { get; set; }

        /// <summary>
        /// RegionalParameters Xml's tag SOLE_PREPOPOLAMENTOVERSIONE.
        /// </summary>
        string SOLE_prepopolamentoVersione { get; set; }

        /// <summary>
        /// RegionalParameters Xml's tag SARDEGNA_INTESTATARIORICETTA_OPZIONESARDEGNACUR.
        /// </summary>
        string SARDEGNA_intestatarioRicetta_OpzioneSardegnaCur { get; set; }
    }

    /// <summary>
    /// Root node of the entire network responses
    /// </summary>
    public interface IPrescriptionResponse
    {
        /// <summary>
        /// Xml's tag IMPORTANTPARAMETERS.
        /// </summary>
        ResponseMetadata ResponseMetadata { get; set; }

        /// <summary>
        /// Xml's tag SESSIONPARAMETERS
        /// </summary>
        Dictionary<string, object> SessionParameters { get; set; }
    }

    /// <summary>
    /// Str_IMPORTANTPARAMETERS or Str_PRESCRIPTIONNETWORKRESPONSE
    /// </summary>
    public interface IResponseMetadata
    {
        /// <summary>
        /// Xml's tag DATASETVERSION.
        /// </summary>
        string DataSetVersion { get; set; }

        /// <summary>
        /// Xml's tag STATUS.
        /// </summary>
        PrescriptionStatus Status { get; set; }

        /// <summary>
        /// Xml's tag REGIONALPARAMETERS.
        /// </summary>
        Dictionary<string, string> RegionalParameters { get; set; }

        /// <summary>
        /// Xml's tag SERVERRESPONSESTATUSTYPE.
        /// </summary>
        ServerResponseStatusType ServerResponseStatusType { get; set; }

        /// <summary>
        /// Xml's tag TIMELAST.
        /// </summary>
        DateTime TimeLast { get; set; }

        /// <summary>
        /// Xml's tag RETURNEDNRE.
        /// </summary>
        string ReturnedNre { get; set; }

        /// <summary>
        /// Xml's tag RETURNEDNRBE.
        /// </summary>
        string ReturnedNrbe { get; set; }

        /// <summary>
        /// Xml's tag RETURNEDPINNRBE.
        /// </summary>
        string ReturnedPinNrbe { get; set; }

        /// <summary>
        /// Xml's tag RETURNEDAUTHENTICATIONCODE.
        /// </summary>
        string ReturnedAuthenticationCode { get; set; }

        /// <summary>
        /// Xml's tag NOTUSEDNREFORDEMAT.
        /// </summary>
        string NotUsedNreForDemat { get; set; }

        /// <summary>
        /// Xml's tag ASSIGNEDIUP.
        /// </summary>
        string AssignedIup { get; set; }

        /// <summary>
        /// Xml's tag XMLPRINTSTREAM.
        /// </summary>
        string XmlPrintStream { get; set; }

        /// <summary>
        /// Xml's tag NOTE.
        /// </summary>
        string Note { get; set; }

        /// <summary>
        /// Xml's tag INFO.
        /// </summary>
        string Info { get; set; }

        /// <summary>
        /// Xml's tag DISPREG.
        /// </summary>
        string DispReg { get; set; }

        /// <summary>
        /// Xml's tag SUSPENSIONTYPE.
        /// </summary>
        string SuspensionType { get; set; }

        /// <summary>
        /// Xml's tag SUSPENSIONMESSAGE.
        /// </summary>
        string SuspensionMessage { get; set; }

        /// <summary>
        /// Xml's tag SUSPENSIONREASONSTOFORCEPRESCRIPTION.
        /// </summary>
        string SuspensionReasonsToForcePrescription { get; set; }

        /// <summary>
        /// Xml's tag SUSPENSIONCHOICETYPE.
        /// </summary>
        AsyncQueueManagementChoiceType SuspensionChoiceType { get; set; }

        /// <summary>
        /// Xml's tag REQUESTEDACTIONLOCKCREDENTIALS.
        /// </summary>
        bool RequestedActionLockCredentials { get; set; }

        /// <summary>
        /// Xml's tag REQUESTEDACTIONEMPTYCREDENTIALS.
        /// </summary>
        bool RequestedActionEmptyCredentials { get; set; }

        /// <summary>
        /// Xml's tag REQUESTEDACTIONEMPTYPIN.
        /// </summary>
        bool RequestedActionEmptyPin { get; set; }

        /// <summary>
        /// Xml's tag REQUESTEDACTIONABORTIMPEGNATIVA.
        /// </summary>
        bool RequestedActionAbortImpegnativa { get; set; }

        /// <summary>
        /// Xml's tag REQUESTEDACTIONRELOGIN.
        /// </summary>
        bool RequestedActionRelogin { get; set; }

        /// <summary>
        /// Xml's tag SENTREQUESTMESSAGE.
        /// </summary>
        string SentRequestMessage { get; set; }

        /// <summary>
        /// Xml's tag RECEIVEDRESPONSEMESSAGE.
        /// </summary>
        string ReceivedResponseMessage { get; set; }

        /// <summary>
        /// Xml's tag RETURNEDIDENTIFICATIVOUNIVOCO.
        /// </summary>
        string ReturnedIdentificativoUnivoco { get; set; }
    }
}
