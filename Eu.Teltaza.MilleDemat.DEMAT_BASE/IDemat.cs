using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Eu.Teltaza.MilleCommons.Beans;

namespace Eu.Teltaza.MilleDemat
{
    /// <summary>
    /// Plug-in di dematerializzazione, come lo chiama il programma che lo carica
    /// </summary>
    public interface IDemat
    {
        /// <summary>
        /// The loading program sets these delegates, and the plug-in writes its logs through them
        /// instead of through a logger of its own.
        /// </summary>
        LogExFunction DelegateLogFunction { get; set; }

        LogFileFunction DelegateLogFileFunction { get; set; }

        void Init(string projectId, Dictionary<string, object> sessionParameters);

        /// <summary>
        /// Invia (o cancella) la prescrizione e restituisce l'esito
        /// </summary>
        PrescriptionResponse Main(PrescriptionDemat prescriptionDemat);

        string DematVisualization(string previewParameters, X509Certificate2 certificatoAutenticazionePerDemat, string urlVisualizzaDemat);

        void Close();
    }
}
