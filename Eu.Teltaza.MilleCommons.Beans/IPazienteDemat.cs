/*
 * Defines the settable shape of the record that PazienteDemat implements. It mixes strings,
 * nullable dates, a Sesso value and references to IAsl, IIndirizzo and IComune. The contract
 * itself adds no validation and no rules between members.
 */
using System;
using System.Collections.Generic;

namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Interfaccia DAO di IPaziente
    /// </summary>
    public interface IPazienteDemat
    {
        string Cognome { get; set; }
        string Nome { get; set; }
        string Titolo { get; set; }
        string CodiceFiscale { get; set; }
        string CodiceSanitario { get; set; }
        string AssistitoSsn { get; set; }
        Sesso Sesso { get; set; }
        string Email { get; set; }
        string Cellulare { get; set; }
        string Telefono { get; set; }
        IAsl AslAppartenenza { get; set; }
        IAsl AslAssistenza { get; set; }
        IIndirizzo Domicilio { get; set; }
        IIndirizzo Residenza { get; set; }
        DateTime? NascitaData { get; set; }
        IComune NascitaComune { get; set; }
        string CodiceTesseraSanitaria { get; set; }
        DateTime? ScadenzaTesseraSantiaria { get; set; }
        string CodiceNazioneTessera { get; set; }
        string IdentificativoIstituzioneTessera { get; set; }
        string IdentificativoPersonaleTessera { get; set; }
        /// <summary>
        /// Nullable pair, so an absent identifier is null rather than a pair of empty or null
        /// strings.
        /// </summary>
        KeyValuePair<string, string>? IdAnagraficoDiProgetto { get; set; }
    }
}
