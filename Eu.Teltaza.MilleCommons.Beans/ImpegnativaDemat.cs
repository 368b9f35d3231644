/*
 * Carries one record's data as a mutable bean: scalar values are string auto-properties, alongside
 * one nested Exemption and two typed lists, with no methods, so the class adds no behavior of its
 * own.
 */
using System.Collections.Generic;

namespace Eu.Teltaza.MilleCommons.Beans
{
    public class ImpegnativaDemat
    {
        public string Attribute_id_aggiuntivo { get; set; }

        public string Tipo_impegnativa { get; set; }

        public string Tipo_visita { get; set; }

        public string Tipo_ricetta { get; set; }

        /// <summary>
        /// Prescription date and time are stored as two separate strings; nothing here parses or
        /// joins them, so their format and any combination are left to the code that sets and reads
        /// them.
        /// </summary>
        public string Data_prescrizione { get; set; }

        public string Ora_prescrizione { get; set; }

        public string Demat_iup { get; set; }

        public string Motivo { get; set; }

        public string Sintesi { get; set; }

        public string Scheda_ammissione { get; set; }

        public string Urgenza { get; set; }

        public string Ripetibile { get; set; }

        public string Concesso_ssn { get; set; }

        public string Otto_per_regione { get; set; }

        public string Totale_confezioni { get; set; }

        public string Oscurata { get; set; }

        public string Informativa { get; set; }

        public string Prelievo_domiciliare { get; set; }

        public string Tipo_medico_firmatario_impegnativa { get; set; }

        public string Numero_tessera { get; set; }

        public string Codice_identificativo_istituzione { get; set; }

        public string Nota_cuf_1 { get; set; }

        public string Nota_cuf_2 { get; set; }

        public string Riquadro_numero_esenzione { get; set; }

        public string Riquadro_r { get; set; }

        public string Opzione_icd9 { get; set; }

        public string Opzione_icd9_su_acc { get; set; }

        public string Opzione_stampa_indirizzo_paziente { get; set; }

        public string Sra_a { get; set; }

        public string Marca_sra_a { get; set; }

        public string Marca_sra_r { get; set; }

        public string Marca_sra_s { get; set; }

        public string Marca_urg_u { get; set; }

        public string Marca_urg_b { get; set; }

        public string Marca_urg_d { get; set; }

        public string Marca_urg_p { get; set; }

        public string Marca_non_esente { get; set; }

        public string Id_impegnativa_mw { get; set; }

        public string Opzione_no_informativa_regionale { get; set; }

        public string Prenota { get; set; }

        public string Prenotazione_sms { get; set; }

        public string Prenotazione_email { get; set; }

        public string Nota_cup { get; set; }

        /// <summary>
        /// Starts as null and is never created here, so readers must allow for a missing Exemption.
        /// </summary>
        public Exemption Esenzione { get; set; }

        /// <summary>
        /// Neither list is initialized, so a new instance has null rather than empty lists; callers
        /// must assign a list before adding items and check for null before iterating.
        /// </summary>
        public List<AccertamentoDemat> Accertamenti { get; set; }

        public List<FarmacoDemat> Farmaci { get; set; }
    }
}
