/*
 * Carries three string fields: an authorization code, a level and an activation value.
 */
namespace Eu.Teltaza.MilleCommons.Beans
{
    public class ConsensoDemat
    {
        public string Codice_autorizzazione { get; set; }
        public string Livello { get; set; }
        public string Attivata { get; set; }
    }
}
