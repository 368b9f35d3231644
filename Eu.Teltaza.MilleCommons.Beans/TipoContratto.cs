namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Contains the User type and their values.
    /// </summary>
    /// <remarks>
    /// Values are defined by MEF. You can not add types here.
    /// </remarks>
    public enum TipoContratto
    {
        /// <summary>
        /// Medico di Medicina Generale convenzionato.
        /// </summary>
        MMG,

        /// <summary>
        /// Pediatra di libera scelta convenzionato.
        /// </summary>
        PLS,

        /// <summary>
        /// Medico di Continuità Assistenziale.
        /// </summary>
        MCA,

        /// <summary>
        /// Medico di Specialistica ambulatoriale convenzionato.
        /// </summary>
        MSP,

        /// <summary>
        /// Medico di Specialistica ambulatoriale accreditato.
        /// </summary>
        MSA,

        /// <summary>
        /// Medico Dipendente del SSN.
        /// </summary>
        MTI,

        /// <summary>
        /// Medico Ospedaliero Accreditato.
        /// </summary>
        MSZ,

        /// <summary>
        /// Medico di Struttura Ospedaliera Accreditata.
        /// </summary>
        MKA
    }
}
