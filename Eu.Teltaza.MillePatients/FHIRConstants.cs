namespace Eu.Teltaza.MillePatients
{
    /// <summary>
    /// Sistemi degli identificativi dei pazienti sul server FHIR regionale del Veneto
    /// </summary>
    public static class FHIRConstants
    {
        /// <summary> Codice fiscale (OID del MEF) </summary>
        public const string _Identifier_CodiceFiscale = "urn:oid:2.16.840.1.113883.2.9.4.3.2";

        /// <summary> Identificativo anagrafico del paziente nel progetto (dossier Veneto) </summary>
        public const string _Identifier_IdAnagraficoDiProgetto = "http://www.teltaza.eu/fhir/veneto/dossier/v7";
    }
}
