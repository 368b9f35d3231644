using Eu.Teltaza.MilleCommons.Beans;
using System.Security.Cryptography.X509Certificates;

namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Interface for all the Beans of Actors section
    /// </summary>
    public interface IActors
    {
        /// <summary>
        /// Xml's tag PAZIENTE.
        /// </summary>
        /// <remarks>ELEMENTO OBBLIGATORIO</remarks>
        Patient Paziente { get; set; }

        /// <summary>
        /// Xml's tag UTENTECORRENTE.
        /// </summary>
        /// <remarks>ELEMENTO OBBLIGATORIO</remarks>
        Practitioner UtenteCorrente { get; set; }

        /// <summary>
        /// Xml's tag TITOLAREASSISTITO.
        /// </summary>
        /// <remarks>ELEMENTO OBBLIGATORIO</remarks>
        Practitioner TitolareAssistito { get; set; }

        /// <summary>
        /// Xml's tag FIRMATARIORICETTA.
        /// </summary>
        Practitioner FirmatarioRicetta { get; set; }

        /// <summary>
        /// Xml's tag INTESTATARIORICETTA.
        /// </summary>
        Practitioner IntestatarioRicetta { get; set; }

        /// <summary>
        /// Xml's tag CREDENZIALIPERDEMAT.
        /// </summary>
        Credentials CredenzialiPerDemat { get; set; }

        /// <summary>
        /// Xml's tag CERTIFICATOAUTENTICAZIONEPERDEMAT.
        /// </summary>
        X509Certificate2 CertificatoAutenticazionePerDemat { get; set; }

        /// <summary>
        /// Xml's tag AUTH2F.
        /// </summary>
        string Auth2F { get; set; }
    }
}
