/*
 * Implements IPazienteDemat with auto-properties only, so a new object holds null strings,
 * references and dates, the default value of Sesso and a null IdAnagraficoDiProgetto. Nothing is
 * validated or copied on assignment.
 */
using System;
using System.Collections.Generic;

namespace Eu.Teltaza.MilleCommons.Beans
{
    public class PazienteDemat : IPazienteDemat
    {
        public string Cognome
        { get; set; }
        public string Nome
        { get; set; }
        public string Titolo
        { get; set; }
        public string CodiceFiscale
        { get; set; }
        public string CodiceSanitario
        { get; set; }
        public string AssistitoSsn
        { get; set; }
        public Sesso Sesso
        { get; set; }
        public string Email
        { get; set; }
        public string Cellulare
        { get; set; }
        public string Telefono
        { get; set; }
        public IAsl AslAppartenenza { get; set; }
        public IAsl AslAssistenza { get; set; }
        /// <summary>
        /// These hold references, so two properties or two patients given the same IIndirizzo
        /// instance share any later change to it.
        /// </summary>
        public IIndirizzo Domicilio { get; set; }
        public IIndirizzo Residenza { get; set; }
        public DateTime? NascitaData
        { get; set; }
        public IComune NascitaComune { get; set; }
        public string CodiceTesseraSanitaria { get; set; }
        /// <summary>
        /// Nullable, so a missing expiry stays null instead of DateTime.MinValue.
        /// </summary>
        public DateTime? ScadenzaTesseraSantiaria { get; set; }
        public string CodiceNazioneTessera
        { get; set; }
        public string IdentificativoIstituzioneTessera
        { get; set; }
        public string IdentificativoPersonaleTessera
        { get; set; }
        public KeyValuePair<string, string>? IdAnagraficoDiProgetto
        { get; set; }
    }
}
