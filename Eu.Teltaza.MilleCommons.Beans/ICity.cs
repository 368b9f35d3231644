namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Interface for all Comune Beans
    /// </summary>
    public interface ICity
    {
        /// <summary>
        /// Xml's tag NOME.
        /// </summary>
        string Nome { get; set; }

        /// <summary>
        /// Xml's tag CODICECATASTALE.
        /// </summary>
        /// <remarks>
        /// REQUIRED ONE OF 3
        /// </remarks>
        string CodiceCatastale { get; set; }

        /// <summary>
        /// Xml's tag CODICEISTAT.
        /// </summary>
        /// <remarks>
        /// REQUIRED ONE OF 3
        /// </remarks>
        string CodiceIstat { get; set; }

        /// <summary>
        /// Xml's tag PROVINCIA.
        /// </summary>
        string Provincia { get; set; }

        /// <summary>
        /// Xml's tag CAP.
        /// </summary>
        string Cap { get; set; }

        /// <summary>
        /// Xml's tag CODICEREGIONE.
        /// </summary>
        string CodiceRegione { get; set; }

        /// <summary>
        /// Check if the city has all his required fields
        /// </summary>
        /// <returns></returns>
        bool IsValid();
    }
}
