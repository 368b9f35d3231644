/*
 * Adds an optional link to its patient to the exemption fields.
 */
#nullable enable
namespace Eu.Teltaza.MilleCommons.Beans
{
    public class ExemptionOnPatient: Exemption
    {
        public Patient? Patient { get; set; }
    }
}
