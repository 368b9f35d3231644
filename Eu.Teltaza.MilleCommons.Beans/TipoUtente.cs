namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Contains the User type and their values.
    /// </summary>
    /// <remarks>
    /// Values are defined by MEF. You can not add types here.
    /// </remarks>
    public enum TipoUtente
    {
        /// <summary>
        /// Sconosciuto
        /// </summary>
        Sconosciuto = -1,

        /// <summary>
        /// 0: Utente amministratore.
        /// </summary>
        /// <remarks>
        ///  This value can't be used.
        /// </remarks>
        Amministratore = 0,

        /// <summary>
        /// 1: Titolare.
        /// </summary>
        Titolare,

        /// <summary>
        /// 2: Sostituto.
        /// </summary>
        Sostituto,

        /// <summary>
        /// 3: Dipendente.
        /// </summary>
        Collaboratore,

        /// <summary>
        /// 5: Convivente.
        /// </summary>
        CLM = 5,

        /// <summary>
        /// 6: Dipendente amministrativo
        /// </summary>
        Infermiere = 6,

        /// <summary>
        /// 26: Partner.   
        /// </summary>
        Partner = 26,

        /// <summary>
        /// 27: Utente di servizio del MMG.
        /// </summary>
        MMG_utenteServizio
    }
}
