namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Interface for all Asl Beans
    /// </summary>
    public interface IAsl
    {
        /// <summary>
        /// Xml's tag CODICE.
        /// </summary>
        string Codice { get; set; }

        /// <summary>
        /// Xml's tag CODICEREGIONE.
        /// </summary>
        string CodiceRegione { get; set; }

        /// <summary>
        /// Xml's tag PROVINCIA.
        /// </summary>
        /// <remarks>
        /// This is a required field. From 09/06/2011.
        /// </remarks>
        string Provincia { get; set; }

        /// <summary>
        /// Xml's tag DISTRETTO.
        /// </summary>
        string Distretto { get; set; }

        /// <summary>
        /// Check if the asl has all his required fields
        /// </summary>
        /// <returns></returns>
        bool IsValid();
    }
}
