namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Interface for all Indirizzo Beans
    /// </summary>
    public interface IAddress
    {
        /// <summary>
        /// Xml's tag VIA.
        /// </summary>
        /// <remarks>
        /// Sometimes I see addresses like "VIA X, 1". In that case, VIA = "VIA X" and NUMERO= "1".
        /// Sometimes, the prescription compilation software don't keep VIA and NUMERO fields separated. I suggest you to send it anyway, because you can't know how to divide them.
        /// </remarks>
        string Via { get; set; }

        /// <summary>
        /// Xml's tag NUMERO.
        /// </summary>
        /// <remarks>
        /// Sometimes I see addresses like "VIA X, 1". In that case, VIA = "VIA X" and NUMERO= "1".
        /// Sometimes, the prescription compilation software don't keep VIA and NUMERO fields separated. I suggest you to send it anyway, because you can't know how to divide them.
        /// </remarks>
        string Numero { get; set; }

        /// <summary>
        /// Xml's tag COMUNE.
        /// </summary>
        Comune Comune { get; set; }

        /// <summary>
        /// Xml's tag CAP.
        /// </summary>
        string Cap { get; set; }

        /// <summary>
        /// Xml's tag PROVINCIA.
        /// </summary>
        /// <remarks>
        /// This is a suggested field (OPTIONAL). You can leave this field null.
        /// </remarks>
        string Provincia { get; set; }

        /// <summary>
        /// Check if the address has all his required fields
        /// </summary>
        /// <returns></returns>
        bool IsValid();
    }
}
