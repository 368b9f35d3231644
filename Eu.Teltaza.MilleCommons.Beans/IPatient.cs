using System;
using System.Collections.Generic;

namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Interface for Paziente Beans
    /// </summary>
    public interface IPatient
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
        /// Xml's tag TITOLO.
        /// </summary>
        string Titolo { get; set; }

        /// <summary>
        /// Xml's tag CODICEFISCALE.
        /// </summary>
        string CodiceFiscale { get; set; }

        /// <summary>
        /// Xml's tag CODICESANITARIO.
        /// </summary>
        string CodiceSanitario { get; set; }

        /// <summary>
        /// Xml's tag ASSISTITOSSN.
        /// </summary>
        string AssistitoSsn { get; set; }

        /// <summary>
        /// Xml's tag SESSO.
        /// </summary>
        Sesso? Sesso { get; set; }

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
        /// Xml's tag ASLAPPARTENENZA.
        /// </summary>
        /// <remarks>
        /// REQUIRED
        /// </remarks>
        Asl AslAppartenenza { get; set; }

        /// <summary>
        /// Xml's tag ASLASSISTENZA.
        /// </summary>
        Asl AslAssistenza { get; set; }

        /// <summary>
        /// Xml's tag DOMICILIO.
        /// </summary>
        Indirizzo Domicilio { get; set; }

        /// <summary>
        /// Xml's tag RESIDENZA.
        /// </summary>
        Indirizzo Residenza { get; set; }

        /// <summary>
        /// Xml's tag NASCITADATA.
        /// </summary>
        DateTime? NascitaData { get; set; }

        /// <summary>
        /// Xml's tag NASCITACOMUNE.
        /// </summary>
        Comune NascitaComune { get; set; }

        /// <summary>
        /// Xml's tag DECESSODATA.
        /// </summary>
        DateTime? DecessoData { get; set; }

        /// <summary>
        /// Xml's tag CODICETESSERASANITARIA.
        /// </summary>
        string CodiceTesseraSanitaria { get; set; }

        /// <summary>
        /// Xml's tag SCADENZATESSERASANITARIA.
        /// </summary>
        DateTime? ScadenzaTesseraSantiaria { get; set; }

        /// <summary>
        /// Xml's tag CODICENAZIONETESSERA.
        /// </summary>
        string CodiceNazioneTessera { get; set; }

        /// <summary>
        /// Xml's tag IDENTIFICATIVOISTITUZIONETESSERA.
        /// </summary>
        string IdentificativoIstituzioneTessera { get; set; }

        /// <summary>
        /// Xml's tag IDENTIFICATIVOPERSONALETESSERA.
        /// </summary>
        string IdentificativoPersonaleTessera { get; set; }

        /// <summary>
        /// Xml's tag IDANAGRAFICODIPROGETTO.
        /// </summary>
        KeyValuePair<string, string>? IdAnagraficoDiProgetto { get; set; }
    }

    /// <summary>
    /// Interface for all fields of Paziente Beans with DataVersion 4.
    /// </summary>
    public interface IPatientFull : IPatient
    {
        /// <summary>
        /// Xml's tag DATASCELTAMMG.
        /// </summary>
        DateTime? DataSceltaMMG { get; set; }

        /// <summary>
        /// Xml's tag DATAREVOCAMMG.
        /// </summary>
        DateTime? DataRevocaMMG { get; set; }

        /// <summary>
        /// Xml's tag DATAFINEASSISTENZASSN.
        /// </summary>
        DateTime? DataFineAssistenzaSSN { get; set; }

        /// <summary>
        /// Xml's tag ESENZIONE.
        /// </summary>
        /// <remarks>
        /// This is a required tag. But you can send result of CalcoloEsenzioni too.
        /// </remarks>
        System.Collections.Generic.List<Exemption> Esenzioni { get; set; }
    }
}
