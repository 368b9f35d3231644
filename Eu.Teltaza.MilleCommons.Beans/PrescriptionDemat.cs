/*
 * Bundles a prescription's Actors, PrescriptionMetadata and PrescriptionData as three settable
 * properties with no logic.
 */
namespace Eu.Teltaza.MilleCommons.Beans
{
	public class PrescriptionDemat : IPrescriptionDemat
	{
		public Actors Actors { get; set; }

        public PrescriptionMetadata PrescriptionMetadata { get; set; }

        public PrescriptionData PrescriptionData { get; set; }

    }
}
