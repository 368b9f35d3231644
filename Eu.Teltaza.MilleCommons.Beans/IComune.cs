namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Interfaccia DAO IComune
    /// </summary>
    public interface IComune
    {
        /// <summary>
        /// Nome del comune
        /// </summary>
        string Nome { get; set; }

        string CodiceCatastale { get; set; }
        string CodiceIstat { get; set; }
        string Provincia { get; set; }
        string Cap { get; set; }
        string CodiceRegione { get; set; }
        /// <summary>
        /// Each implementation defines what valid means; this interface fixes no rule.
        /// </summary>
        bool IsValid();
    }
}
