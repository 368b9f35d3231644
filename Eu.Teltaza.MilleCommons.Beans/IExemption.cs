using System;

namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Interface for Esenzione Beans
    /// </summary>
    public interface IExemption
    {
        /// <summary>
        /// Xml's tag CODICE_ICD9_CM.
        /// </summary>
        string Codice_icd9_cm { get; set; }

        /// <summary>
        /// Xml's tag CODICE_MW_ESENZIONE.
        /// </summary>
        string Codice_mw_esenzione { get; set; }

        /// <summary>
        /// Xml's tag CODICE_NAZIONALE_ESENZIONE.
        /// </summary>
        string Codice_nazionale_esenzione { get; set; }

        /// <summary>
        /// Xml's tag CODICE_REGIONALE_ESENZIONE.
        /// </summary>
        string Codice_regionale_esenzione { get; set; }

        /// <summary>
        /// Xml's tag NOME_ESENZIONE.
        /// </summary>
        string Nome_esenzione { get; set; }

        /// <summary>
        /// Xml's tag NUMERO_ESENZIONE.
        /// </summary>
        string Numero_esenzione { get; set; }

        /// <summary>
        /// Xml's tag DATA_INIZIO_ESENZIONE.
        /// </summary>
        DateTime? Data_inizio_esenzione { get; set; }

        /// <summary>
        /// Xml's tag DATA_SCADENZA_ESENZIONE.
        /// </summary>
        DateTime? Data_scadenza_esenzione { get; set; }
    }
}
