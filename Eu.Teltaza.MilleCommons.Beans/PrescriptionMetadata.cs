/*
 * Carries the settings for one prescription operation as mutable properties. These are a
 * cancellation flag with its identifiers, a status, a map of per-region parameters, and flat
 * string options whose names carry region or service prefixes. Every value is a plain string or
 * bool set by the caller, and nothing here validates or derives them. ReadOnlyMetadata copies most
 * of these into a fixed snapshot.
 */
using System.Collections.Generic;

namespace Eu.Teltaza.MilleCommons.Beans
{
    public class PrescriptionMetadata : IPrescriptionMetadata
    {
        public bool IsCancellation { get; set; }

        public string NreForDemat { get; set; }

        public string NreForCancellation { get; set; }
        public string NrbeForCancellation { get; set; }
        public string PinNrbeForCancellation { get; set; }
        public string PrescriptionRowId { get; set; }
        public string ConcessoSSN { get; set; }
        public string StampaFacsimile { get; set; }
        public string DataSetVersion { get; set; }

        /// <summary>
        /// Starts at the enum's default value, as nothing here assigns it.
        /// </summary>
        public PrescriptionStatus Status { get; set; }

        /// <Summary>
        /// Dictionary contenente i parametri propri di ogni regione per la demat
        /// </Summary>
        public Dictionary<string, string> RegionalParameters { get; set; }

        /// <summary>
        /// The options from here on are raw strings with no defaults, so each is null until set and
        /// any parsing falls to whoever reads it.
        /// </summary>
        public string OPZIONE_CAMPANIA_urltest_invio_demat_nssn { get; set; }
        public string OPZIONE_CAMPANIA_urltest_annulla_demat_non_ssn { get; set; }
        public string OPZIONE_CAMPANIA_urltest_visua_demat { get; set; }
        public string OPZIONE_MEF_urltest_invio_demat { get; set; }
        public string OPZIONE_MEF_urltest_invio_demat_non_ssn {get; set; }
        public string OPZIONE_MEF_urltest_annulla_demat { get; set; }
        public string OPZIONE_MEF_urltest_annulla_demat_non_ssn { get; set; }
        public string OPZIONE_MEF_urltest_visua_demat { get; set; }
        public string OPZIONE_demat_versione_promemoria { get; set; }
        public string OPZIONE_demat_nonssn_timeout { get; set; }
        public string OPZIONE_firmatario_ha_suoi_nre { get; set; }
        public string OPZIONE_codice_asl_pre_accorpamento { get; set; }
        public string LAZIO_protocolloImpegnativa { get; set; }
        public string SOLE_prepopolamentoVersione { get; set; }
        public string SARDEGNA_intestatarioRicetta_OpzioneSardegnaCur { get; set; }
        public string EndpointPrescriptionAvailibility { get; set; }
    }
}
