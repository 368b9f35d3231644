/*
 * Resolves the address of each remote service. Every property reads its own key from the program's
 * appSettings each time it is accessed. It falls back to the built-in address written beside it
 * when the key is absent.
 */
using System.Configuration;

namespace Eu.Teltaza.MilleCommons.Utility
{
    /// <summary>
    /// Indirizzi dei servizi: dagli appSettings del programma, altrimenti quelli di produzione
    /// </summary>
    public static class ConfigurationsProvider
    {
        public static string ElencoAssistitiMEF => Get("ElencoAssistitiMEF", "https://medici.sistemats.it/ElencoAssistitiWeb/services/ElencoAssistiti");

        public static string ElencoEsentiRedditoMEF => Get("ElencoEsentiRedditoMEF", "https://medici.sistemats.it/EsenzioniRedditoWeb/services/ListaEsentiReddito");

        public static string InvioPrescrittoMEF => Get("InvioPrescrittoMEF", "https://demservice.sanita.finanze.it/DemRicettaPrescrittoServicesWeb/services/demInvioPrescritto");

        public static string InvioPrescrittoRicettaBiancaMEF => Get("InvioPrescrittoRicettaBiancaMEF", "https://demservice.sanita.finanze.it/DemRicettaBiancaServicesWeb/services/demInvioPrescrittoRicettaBianca");

        public static string AnnullaPrescrittoMEF => Get("AnnullaPrescrittoMEF", "https://demservice.sanita.finanze.it/DemRicettaPrescrittoServicesWeb/services/demAnnullaPrescritto");

        public static string AnnullaPrescrittoRicettaBiancaMEF => Get("AnnullaPrescrittoRicettaBiancaMEF", "https://demservice.sanita.finanze.it/DemRicettaBiancaServicesWeb/services/demAnnullaPrescrittoRicettaBianca");

        public static string PazientiVenetoFHIR => Get("PazientiVenetoFHIR", "https://fhir.regione.veneto.it/fhir");

        /// <summary>
        /// A key that is present but empty counts as absent. For example, `&lt;add
        /// key="InvioPrescrittoMEF" value=""/&gt;` still yields the built-in address instead of an
        /// empty URL. Nothing is cached here, so each property access queries ConfigurationManager
        /// again.
        /// </summary>
        private static string Get(string key, string defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
