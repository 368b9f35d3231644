using System;
using System.Collections.Generic;

namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Plain data holder with auto-properties only. Nothing here validates or checks for null, so
    /// fields described as mandatory for invoices are not enforced by this class. Value-type
    /// members are nullable so that "not set" stays distinct from a default such as
    /// DateTime.MinValue.
    /// </summary>
    public class Patient : IPatient
    {
        

        /// <summary>
        /// Can be null or empty. Any required-field check has to happen where the patient is used.
        /// </summary>
        public String Cognome { get; set; }

        public String Nome { get; set; }

        /// <summary>
        /// Titolo (Dott.)
        /// </summary>
        public String Titolo { get; set; }




        /// <summary>
        /// Codice Fiscale del Paziente, obbligatorio se usato per fatture
        /// </summary>
        public String CodiceFiscale { get; set; }



        /// <summary>
        /// Tessera sanitaria
        /// </summary>
        public String CodiceSanitario { get; set; }

        /// <summary>
        /// Indica se il paziente è un residente del servizio sanitario nazionale
        /// https://www.sanita.it/finanziamenti/sistemi-informativi-ssn/specifiche-e-macro-istruzioni/-/documents/38881265/55298655/anagrafica_assistiti_VO004-v2.pdf
        /// Da valorizzare obblicatoriamente per assistiti operati a Livello SAC
        /// </summary>
        public String AssistitoSsn { get; set; }


        /// <summary>
        /// M or F
        /// </summary>
        public Sesso? Sesso { get; set; }


        /// <summary>
        /// Indirizzo email del paziente
        /// </summary>
        public String Email { get; set; }


        /// <summary>
        /// Numero di cellulare del Paziente 
        /// </summary>
        public String Cellulare { get; set; }


        /// <summary>
        /// Numero telefono del Paziente
        /// </summary>
        public String Telefono { get; set; }


        /// <summary>
        /// ASL Appartenenza
        /// </summary>
        public Asl AslAppartenenza { get; set; }

        /// <summary>
        /// ASL Erogante
        /// </summary>
        public Asl AslAssistenza { get; set; }

        /// <summary>
        /// Indirizzo di Domicilio
        /// </summary>
        public Indirizzo Domicilio { get; set; }

        /// <summary>
        /// Kept separate from Domicilio, and neither property is ever copied from the other here. A
        /// caller that needs a fallback has to choose one itself.
        /// </summary>
        public Indirizzo Residenza { get; set; }

        /// <summary>
        /// Data di Nascita del Paziente, obbligatorio se usato per fatture
        /// </summary>
        public DateTime? NascitaData { get; set; }


        /// <summary>
        /// Comune di Nascita del Paziente, obbligatorio se usato per fatture
        /// </summary>
        public Comune NascitaComune { get; set; }

        /// <summary>
        ///  Data di morte del Paziente
        /// </summary>
        public DateTime? DecessoData { get; set; }


        /// <summary>
        /// Codice Tessera Sanitario
        /// </summary>
        public String CodiceTesseraSanitaria { get; set; }


        /// <summary>
        /// Validità della Tessera Sanitaria
        /// </summary>
        public DateTime? ScadenzaTesseraSantiaria { get; set; }


        /// <summary>
        /// Codice della Nazione che ha rilasciato la tessera
        /// </summary>
        public String CodiceNazioneTessera { get; set; }


        /// <summary>
        /// Identificativo dell'Istituzione/Ente che ha rilasciato la tessera
        /// </summary>
        public String IdentificativoIstituzioneTessera { get; set; }


        /// <summary>
        /// Identifiativo personale/matricola
        /// </summary>
        public String IdentificativoPersonaleTessera { get; set; }

        /// <summary>
        /// Coppia chiave->valore con informazioni aggiuntive sull'anagrafico paziente
        /// Chiave->identificativo del dato
        /// Valore->informazione
        /// </summary>
        public KeyValuePair<String, String>? IdAnagraficoDiProgetto { get; set; }

        
    }
}
