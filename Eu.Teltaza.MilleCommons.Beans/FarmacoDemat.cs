/*
 * Holds one drug entry as a plain, mutable set of auto-properties with no validation, parsing or
 * behaviour, so callers fill and read each field directly.
 */
using System.Runtime;

namespace Eu.Teltaza.MilleCommons.Beans
{
    public class FarmacoDemat
    {
        /// <summary>
        /// As a non-nullable int, an unset quantity reads as 0, which cannot be told apart from an
        /// explicit zero.
        /// </summary>
        public int Quantita_da_riga_impegnativa { get; set; }

        /// <summary>
        /// Unlike the quantity above, this is nullable, so null can mark a value that was never set
        /// while 0 stays a real value.
        /// </summary>
        public int? Numero_ripetibilita_da_riga_impegnativa { get; set; }

        public string Attribute_io_id_problema { get; set; }

        /// <summary>
        /// This and every property below are strings that default to null, and no format is
        /// enforced here, so callers must handle null and parse any values themselves.
        /// </summary>
        public string Codice_minsan { get; set; }
        public string Codice_atc { get; set; }
        public string Nome_farmaco_stampato { get; set; }
        public string Modo_farmaco_stampato { get; set; }
        public string Nome_prescrizione { get; set; }
        public string Codice_equivalenza { get; set; }
        public string Nome_equivalenza { get; set; }
        public string Nome_breve_equivalenza { get; set; }
        public string Nota_cuf_assegnata { get; set; }
        public string Farmaco_fascia { get; set; }
        public string Ripetibile { get; set; }
        public string Tdl { get; set; }
        public string Mesi_validita { get; set; }
        public string Posologia { get; set; }
        public string Obbligatorio_codice { get; set; }
        public string Codice_ter { get; set; }
        public string Annotazione_terapia { get; set; }
        public string Farmaco_continuazione { get; set; }
        public string Piano_apertura { get; set; }
        public string Piano_scadenza { get; set; }
        public string Piano_numero { get; set; }
        public string Piano_note { get; set; }
        public string Piano_da_inviare { get; set; }
        public string Durata_Trattamento { get; set; }
        public string Modalita_Impiego { get; set; }
        public string Preparaz_Farmaceutica { get; set; }
    }

}
