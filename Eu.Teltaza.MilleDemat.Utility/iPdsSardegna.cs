namespace Eu.Teltaza.MilleDemat.Utility
{
    /// <summary>
    /// Servizio della Regione Sardegna che assegna lo IUP alle ricette rosse; l'istanza la passa il chiamante.
    /// </summary>
    public interface iPdsSardegna
    {
        /// <summary>
        /// Restituisce lo IUP (codice ISER+IUN) per il CUR indicato.
        /// </summary>
        string GetIUD(string opzioneSardegnaCur);
    }
}
