namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Sesso del paziente o utente
    /// </summary>
    public enum Sesso : int
    {
        /// <summary> 0 </summary>
        Maschio,

        /// <summary> 1 </summary>
        Femmina
    }
}
