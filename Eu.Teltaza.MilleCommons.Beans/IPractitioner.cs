namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Interface for all Practitioner Beans
    /// </summary>
    public interface IPractitioner
    {
        /// <summary>
        /// Xml's tag COGNOME.
        /// </summary>
        string Cognome { get; set; }

        /// <summary>
        /// Xml's tag NOME.
        /// </summary>
        string Nome { get; set; }

        /// <summary>
        /// Xml's tag CODICEFISCALE.
        /// </summary>
        string CodiceFiscale { get; set; }

        /// <summary>
        /// Xml's tag CODICEREGIONALE.
        /// </summary>
        /// <remarks>
        /// REQUIRED ONE OF TWO (OPTIONAL)
        /// </remarks>
        string CodiceRegionale { get; set; }

        /// <summary>
        /// Xml's tag CODICEREGIONE.
        /// </summary>
        string CodiceRegione { get; set; }

        /// <summary>
        /// Xml's tag CODICEASL.
        /// </summary>
        string CodiceAsl { get; set; }

        /// <summary>
        /// Xml's tag CODICESTRUTTURASANITARIA.
        /// </summary>
        string CodiceStrutturaSanitaria { get; set; }

        /// <summary>
        /// Xml's tag NUMEROISCRIZIONEALBO.
        /// </summary>
        string NumeroIscrizioneAlbo { get; set; }

        /// <summary>
        /// Xml's tag PROVINCIAISCRIZIONEALBO.
        /// </summary>
        string ProvinciaIscrizioneAlbo { get; set; }

        /// <summary>
        /// Xml's tag REGIONEISCRIZIONEALBO.
        /// </summary>
        string RegioneIscrizioneAlbo { get; set; }

        /// <summary>
        /// Xml's tag TITOLOPROFESSIONALE.
        /// </summary>
        /// <remarks>
        /// This is a required field. From 02/05/2011
        /// </remarks>
        string TitoloProfessionale { get; set; }

        /// <summary>
        /// Xml's tag EMAIL.
        /// </summary>
        /// <remarks>
        /// This is a suggested field (OPTIONAL). You can leave this field null.
        /// </remarks>
        string Email { get; set; }

        /// <summary>
        /// Xml's tag CELLULARE.
        /// </summary>
        string Cellulare { get; set; }

        /// <summary>
        /// Xml's tag TELEFONO.
        /// </summary>
        string Telefono { get; set; }

        /// <summary>
        /// Xml's tag SOSTITUITOCENSITOASL.
        /// </summary>
        bool IsSostitutoCensitoAsl { get; set; }

        /// <summary>
        /// Xml's tag TIPO.
        /// </summary>
        TipoUtente Tipo { get; set; }

        /// <summary>
        /// Xml's tag CONTRATTO.
        /// </summary>
        TipoContratto Contratto { get; set; }

        /// <summary>
        /// Xml's tag DOMICILIO.
        /// </summary>
        Indirizzo Domicilio { get; set; }
    }
}
