/*
 * Describes one exemption as optional name, codes and number plus start and expiry dates, with no
 * checks on how they relate.
 */
using System;

#nullable enable
namespace Eu.Teltaza.MilleCommons.Beans
{
    public class Exemption: IExemption
    {
        public string? Nome_esenzione { get; set; }
        public string? Codice_mw_esenzione { get; set; }
        public string? Numero_esenzione { get; set; }
        public string? Codice_icd9_cm { get; set; }
        public string? Codice_regionale_esenzione { get; set; }
        public string? Codice_nazionale_esenzione { get; set; }
        /// <summary>
        /// A null date means the value was not given.
        /// </summary>
        public DateTime? Data_inizio_esenzione { get; set; }
        public DateTime? Data_scadenza_esenzione { get; set; }
    }
}
