/*
 * Models an address whose municipality object is created in the constructor, so a new instance
 * starts with an empty Comune rather than null.
 */
#nullable enable
namespace Eu.Teltaza.MilleCommons.Beans
{
    public class Indirizzo: IAddress
    {
        public string? Via { get; set; }
        public string? Numero { get; set; }
        public Comune? Comune { get; set; }
        public Indirizzo()
        {
            Comune = new Comune();
        }
        public string? Cap { get; set; }
        public string? Provincia { get; set; }

        public bool IsValid()
        {
            // Valid needs at least one of its own fields filled and a valid Comune; for example,
            // Via set but an empty Comune gives false.
            if((!string.IsNullOrEmpty(this.Via)
                || !string.IsNullOrEmpty(this.Numero)
                || !string.IsNullOrEmpty(this.Cap)
                || !string.IsNullOrEmpty(this.Provincia))
                && this.Comune.IsValid())
                return true;
            return false;
        }
    }
}
