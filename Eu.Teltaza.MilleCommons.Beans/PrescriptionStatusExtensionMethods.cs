/*
 * Turns a single-letter PrescriptionStatus code into an uppercase Italian status label, so a
 * status can be shown or logged by name instead of by its letter.
 */
namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Static class containing an extension method for the enum PrescriptionStatus
    /// </summary>
    public static class PrescriptionStatusExtensionMethods
    {
        /// <summary>
        /// Resolves the label with a switch over ten letters; for example, PrescriptionStatus.P
        /// gives "PARZIALMENTE_EROGATA".
        /// </summary>
        public static string Decode(this PrescriptionStatus status)
        {
            switch (status)
            {
                case PrescriptionStatus.D:
                    return "DESCRITTA";
                case PrescriptionStatus.E:
                    return "EROGATA";
                case PrescriptionStatus.I:
                    return "INVALIDATA";
                case PrescriptionStatus.L:
                    return "CONSEGNATA";
                case PrescriptionStatus.N:
                    return "CANCELLATA_NON_EROGATA";
                case PrescriptionStatus.O:
                    return "CONSEGNATA_ARRIVO";
                case PrescriptionStatus.P:
                    return "PARZIALMENTE_EROGATA";
                case PrescriptionStatus.S:
                    return "SOSPESA";
                case PrescriptionStatus.U:
                    return "USURPATA";
                case PrescriptionStatus.W:
                    return "WORKFLOW";
                // Any value without a case, such as an integer cast to the enum, gives an empty
                // string instead of an exception.
                default:
                    return string.Empty;

            }
        }
    }
}
