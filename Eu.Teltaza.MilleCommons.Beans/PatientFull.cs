/*
 * Gathers a patient's identity, contacts, ASL, addresses, birth and death data, health-card
 * fields, GP choice dates and exemptions into one settable record; only the exemption list is
 * created up front, so every other reference property starts as null.
 */
using System;
using System.Collections.Generic;

#nullable enable
namespace Eu.Teltaza.MilleCommons.Beans
{
    public class PatientFull: IPatientFull
    {
        public string? Cognome { get; set; }
        public string? Nome { get; set; }
        public string? Titolo { get; set; }
        public string? CodiceFiscale { get; set; }
        public string? CodiceSanitario { get; set; }
        public string? AssistitoSsn { get; set; }
        public Sesso? Sesso { get; set; }
        public string? Email { get; set; }
        public string? Cellulare { get; set; }
        public string? Telefono { get; set; }
        public Asl? AslAppartenenza { get; set; }
        public Asl? AslAssistenza { get; set; }
        public Indirizzo? Domicilio { get; set; }
        public Indirizzo? Residenza { get; set; }
        public DateTime? NascitaData { get; set; }
        public Comune? NascitaComune { get; set; }
        public DateTime? DecessoData { get; set; }
        public string? CodiceTesseraSanitaria { get; set; }
        public DateTime? ScadenzaTesseraSantiaria { get; set; }
        public string? CodiceNazioneTessera { get; set; }
        public string? IdentificativoIstituzioneTessera { get; set; }
        public string? IdentificativoPersonaleTessera { get; set; }
        /// <summary>
        /// A nullable pair, so read it through HasValue and Value; null means no project identifier
        /// was set.
        /// </summary>
        public KeyValuePair<string,string>? IdAnagraficoDiProgetto { get; set; }
        public DateTime? DataSceltaMMG { get; set; }
        public DateTime? DataRevocaMMG { get; set; }
        public DateTime? DataFineAssistenzaSSN { get; set; }
        /// <summary>
        /// The constructor fills this with an empty list, so callers can add to it without a null
        /// check unless it is later set to null.
        /// </summary>
        public List<Exemption> Esenzioni { get; set; }

        public PatientFull()
        {
            Esenzioni = new List<Exemption>();
        }
    }
}
