/*
 * Takes a one-time snapshot of a PrescriptionMetadata so that code receiving it can read the
 * values but not change them. The constructor copies each scalar into a private readonly field,
 * and each public property only returns its field, so the object never changes once built. Strings
 * are immutable, so later assignments to the source PrescriptionMetadata do not reach the
 * snapshot. DataSetVersion, Status and RegionalParameters are not copied and have no counterpart
 * here.
 */
namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// The single constructor is the only way to set any value, so an empty instance cannot be
    /// created and an existing one cannot be changed afterwards.
    /// </summary>
    public class ReadOnlyMetadata
    {
        #region properties

        /// <summary>
        /// Returns the flag as it stood when the snapshot was taken, which is false if the source
        /// never set it.
        /// </summary>
        public bool IsCancellation { get { return readOnlyIsCancellation; } }

        /// <summary>
        /// Null when the source value was null; the getter passes the value through unchanged, with
        /// no trimming or checking.
        /// </summary>
        public string NreForDemat { get { return readOnlyNreForDemat; } }

        /// <summary>
        /// The three cancellation identifiers are copied independently, and nothing checks that
        /// they are set together or that IsCancellation is true.
        /// </summary>
        public string NreForCancellation { get { return readOnlyNreForCancellation; } }
        public string NrbeForCancellation { get { return readOnlyNrbeForCancellation; } }
        public string PinNrbeForCancellation { get { return readOnlyPinNrbeForCancellation; } }
        public string ConcessoSSN { get { return readOnlyConcessoSSN; } }
        public string StampaFacsimile { get { return readOnlyStampaFacsimile; } }

        /// <summary>
        /// Passed through as an opaque string with no format check.
        /// </summary>
        public string PrescriptionRowId { get { return readOnlyPrescriptionRowId; } }
        /// <summary>
        /// The option properties below mirror PrescriptionMetadata one for one by identical names.
        /// Adding an option there needs a property, a field and a constructor line here, or the
        /// snapshot silently leaves it out.
        /// </summary>
        public string OPZIONE_CAMPANIA_urltest_invio_demat_nssn { get { return readOnlyOPZIONE_CAMPANIA_urltest_invio_demat_nssn; } }
        public string OPZIONE_CAMPANIA_urltest_annulla_demat_non_ssn { get { return readOnlyOPZIONE_CAMPANIA_urltest_annulla_demat_non_ssn; } }
        public string OPZIONE_CAMPANIA_urltest_visua_demat { get { return readOnlyOPZIONE_CAMPANIA_urltest_visua_demat; } }
        public string OPZIONE_MEF_urltest_invio_demat { get { return readOnlyOPZIONE_MEF_urltest_invio_demat; } }
        public string OPZIONE_MEF_urltest_invio_demat_non_ssn { get { return readOnlyOPZIONE_MEF_urltest_invio_demat_non_ssn; } }
        public string OPZIONE_MEF_urltest_annulla_demat { get { return readOnlyOPZIONE_MEF_urltest_annulla_demat; } }
        public string OPZIONE_MEF_urltest_annulla_demat_non_ssn { get { return readOnlyOPZIONE_MEF_urltest_annulla_demat_non_ssn; } }
        public string OPZIONE_MEF_urltest_visua_demat { get { return readOnlyOPZIONE_MEF_urltest_visua_demat; } }
        public string OPZIONE_demat_versione_promemoria { get { return readOnlyOPZIONE_demat_versione_promemoria; } }
        /// <summary>
        /// Still a string, not a number, so a caller that needs a number must parse it and handle
        /// null or non-numeric text itself.
        /// </summary>
        public string OPZIONE_demat_nonssn_timeout { get { return readOnlyOPZIONE_demat_nonssn_timeout; } }
        public string OPZIONE_firmatario_ha_suoi_nre { get { return readOnlyOPZIONE_firmatario_ha_suoi_nre; } }
        public string OPZIONE_codice_asl_pre_accorpamento { get { return readOnlyOPZIONE_codice_asl_pre_accorpamento; } }
        public string LAZIO_protocolloImpegnativa { get { return readOnlyLAZIO_protocolloImpegnativa; } }
        public string SOLE_prepopolamentoVersione { get { return readOnlySOLE_prepopolamentoVersione; } }
        public string SARDEGNA_intestatarioRicetta_OpzioneSardegnaCur { get { return readOnlySARDEGNA_intestatarioRicetta_OpzioneSardegnaCur; } }
        public string EndpointPrescriptionAvailibility { get { return readOnlyEndpointPrescriptionAvailibility; } }

        #endregion

        #region attributes

        /// <summary>
        /// Each field is assigned once in the constructor, and readonly turns any later assignment
        /// outside a constructor into a compile error.
        /// </summary>
        private readonly bool readOnlyIsCancellation;
        private readonly string readOnlyNreForDemat;
        private readonly string readOnlyNreForCancellation;
        private readonly string readOnlyNrbeForCancellation;
        private readonly string readOnlyPinNrbeForCancellation;
        private readonly string readOnlyConcessoSSN;
        private readonly string readOnlyStampaFacsimile;
        private readonly string readOnlyPrescriptionRowId;
        private readonly string readOnlyOPZIONE_CAMPANIA_urltest_invio_demat_nssn;
        private readonly string readOnlyOPZIONE_CAMPANIA_urltest_annulla_demat_non_ssn;
        private readonly string readOnlyOPZIONE_CAMPANIA_urltest_visua_demat;
        private readonly string readOnlyOPZIONE_MEF_urltest_invio_demat;
        private readonly string readOnlyOPZIONE_MEF_urltest_invio_demat_non_ssn;
        private readonly string readOnlyOPZIONE_MEF_urltest_annulla_demat;
        private readonly string readOnlyOPZIONE_MEF_urltest_annulla_demat_non_ssn;
        private readonly string readOnlyOPZIONE_MEF_urltest_visua_demat;
        private readonly string readOnlyOPZIONE_demat_versione_promemoria;
        private readonly string readOnlyOPZIONE_demat_nonssn_timeout;
        private readonly string readOnlyOPZIONE_firmatario_ha_suoi_nre;
        private readonly string readOnlyOPZIONE_codice_asl_pre_accorpamento;
        private readonly string readOnlyLAZIO_protocolloImpegnativa;
        private readonly string readOnlySOLE_prepopolamentoVersione;
        private readonly string readOnlySARDEGNA_intestatarioRicetta_OpzioneSardegnaCur;
        private readonly string readOnlyEndpointPrescriptionAvailibility;

        #endregion

        #region ctor

        /// <summary>
        /// Reads each copied property from the argument once. A null argument throws
        /// NullReferenceException at the first assignment, before any field is set. Each copied
        /// value is a bool or a string reference, so nothing done to the source afterwards alters
        /// the snapshot.
        /// </summary>
        public ReadOnlyMetadata(PrescriptionMetadata prescriptionMetadata)
        {
            // The copies follow the field declarations in order; each assignment is independent,
            // so reordering them changes nothing.
            this.readOnlyIsCancellation = prescriptionMetadata.IsCancellation;
            this.readOnlyNreForDemat = prescriptionMetadata.NreForDemat;
            this.readOnlyNreForCancellation = prescriptionMetadata.NreForCancellation;
            this.readOnlyNrbeForCancellation = prescriptionMetadata.NrbeForCancellation;
            this.readOnlyPinNrbeForCancellation = prescriptionMetadata.PinNrbeForCancellation;
            this.readOnlyConcessoSSN = prescriptionMetadata.ConcessoSSN;
            this.readOnlyStampaFacsimile = prescriptionMetadata.StampaFacsimile;
            this.readOnlyPrescriptionRowId = prescriptionMetadata.PrescriptionRowId;
            this.readOnlyOPZIONE_CAMPANIA_urltest_invio_demat_nssn = prescriptionMetadata.OPZIONE_CAMPANIA_urltest_invio_demat_nssn;
            this.readOnlyOPZIONE_CAMPANIA_urltest_annulla_demat_non_ssn = prescriptionMetadata.OPZIONE_CAMPANIA_urltest_annulla_demat_non_ssn;
            this.readOnlyOPZIONE_CAMPANIA_urltest_visua_demat = prescriptionMetadata.OPZIONE_CAMPANIA_urltest_visua_demat;
            this.readOnlyOPZIONE_MEF_urltest_invio_demat = prescriptionMetadata.OPZIONE_MEF_urltest_invio_demat;
            this.readOnlyOPZIONE_MEF_urltest_invio_demat_non_ssn = prescriptionMetadata.OPZIONE_MEF_urltest_invio_demat_non_ssn;
            this.readOnlyOPZIONE_MEF_urltest_annulla_demat = prescriptionMetadata.OPZIONE_MEF_urltest_annulla_demat;
            this.readOnlyOPZIONE_MEF_urltest_annulla_demat_non_ssn = prescriptionMetadata.OPZIONE_MEF_urltest_annulla_demat_non_ssn;
            this.readOnlyOPZIONE_MEF_urltest_visua_demat = prescriptionMetadata.OPZIONE_MEF_urltest_visua_demat;
            this.readOnlyOPZIONE_demat_versione_promemoria = prescriptionMetadata.OPZIONE_demat_versione_promemoria;
            this.readOnlyOPZIONE_demat_nonssn_timeout = prescriptionMetadata.OPZIONE_demat_nonssn_timeout;
            this.readOnlyOPZIONE_firmatario_ha_suoi_nre = prescriptionMetadata.OPZIONE_firmatario_ha_suoi_nre;
            this.readOnlyOPZIONE_codice_asl_pre_accorpamento = prescriptionMetadata.OPZIONE_codice_asl_pre_accorpamento;
            this.readOnlyLAZIO_protocolloImpegnativa = prescriptionMetadata.LAZIO_protocolloImpegnativa;
            this.readOnlySOLE_prepopolamentoVersione = prescriptionMetadata.SOLE_prepopolamentoVersione;
            this.readOnlySARDEGNA_intestatarioRicetta_OpzioneSardegnaCur = prescriptionMetadata.SARDEGNA_intestatarioRicetta_OpzioneSardegnaCur;
            // The Availibility spelling matches the source property name and must stay identical
            // on both sides for this assignment to compile.
            this.readOnlyEndpointPrescriptionAvailibility = prescriptionMetadata.EndpointPrescriptionAvailibility;
        }

        #endregion
    }
}
