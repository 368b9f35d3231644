/*
 * Holds the patient, four Practitioner roles, the Demat credentials and authentication
 * certificate, and the Auth2F string, all as plain settable properties with no logic of their own.
 */
using System.Security.Cryptography.X509Certificates;

namespace Eu.Teltaza.MilleCommons.Beans
{
	public class Actors : IActors
	{
        public Patient Paziente { get; set; }

        public Practitioner UtenteCorrente { get; set; }
        
        public Practitioner TitolareAssistito { get; set; }

        public Practitioner FirmatarioRicetta { get; set; }

        public Practitioner IntestatarioRicetta { get; set; }

        public Credentials CredenzialiPerDemat { get; set; }

        public X509Certificate2 CertificatoAutenticazionePerDemat { get; set; }

        public string Auth2F { get; set; }

    }
}
