using System.ComponentModel;

namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Tipi di oid ormai vecchi, nella nuova versione (V4 da nre 67) è stato definito un algoritmo per definire la stringa oid utile allo scopo
    /// </summary>
    public enum OID_Organization
    {
        /// <summary> MEF </summary>
        [Description("2.16.840.1.113883.2.9.4.3.2")]
        MEF,

        /// <summary> Ministero Salute [1] </summary>
        [Description("2.16.840.1.113883.2.9.4.1.1")]
        MINISTERO_SALUTE
    }
}
