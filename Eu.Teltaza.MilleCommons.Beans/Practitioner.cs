/*
 * Plain data holder implementing IPractitioner: personal and tax identifiers, regional and
 * health-authority codes, professional register details, contact numbers, user and contract type,
 * and a domicile address, all as settable properties with no validation or logic.
 */
namespace Eu.Teltaza.MilleCommons.Beans
{
    public class Practitioner : IPractitioner
    {
        public string Cognome { get; set; }
        public string Nome { get; set; }
        public string CodiceFiscale { get; set; }
        public string CodiceRegionale { get; set; }
        public string CodiceRegione { get; set; }
        public string CodiceAsl { get; set; }
        public string CodiceStrutturaSanitaria { get; set; }
        public string NumeroIscrizioneAlbo { get; set; }
        public string ProvinciaIscrizioneAlbo { get; set; }
        public string RegioneIscrizioneAlbo { get; set; }
        public string TitoloProfessionale { get; set; }
        public string Email { get; set; }
        public string Cellulare { get; set; }
        public string Telefono { get; set; }
        /// <summary>
        /// Defaults to false when never assigned.
        /// </summary>
        public bool IsSostitutoCensitoAsl { get; set; }
        /// <summary>
        /// When never assigned, Tipo and Contratto hold the zero value of their enum types, and
        /// Domicilio is null.
        /// </summary>
        public TipoUtente Tipo { get; set; }
        public TipoContratto Contratto { get; set; }
        public Indirizzo Domicilio { get; set; }
    }
}
