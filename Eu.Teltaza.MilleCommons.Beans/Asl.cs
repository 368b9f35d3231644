/*
 * Holds an ASL record as four optional strings and reports it as valid when at least one of them
 * is filled.
 */
#nullable enable
namespace Eu.Teltaza.MilleCommons.Beans
{
    public class Asl: IAsl
    {
        public string? Codice { get; set; }
        public string? CodiceRegione { get; set; }
        public string? Provincia { get; set; }
        public string? Distretto { get; set; }
                      
        public bool IsValid()
        {
            // Any single non-null, non-empty field is enough; for example, with only Provincia set
            // the method returns true.
            if(!string.IsNullOrEmpty(this.Distretto)
                || !string.IsNullOrEmpty(this.Codice)
                || !string.IsNullOrEmpty(this.Provincia)
                || !string.IsNullOrEmpty(this.CodiceRegione))
                return true;
            return false;
        }
    }
}
