/*
 * Holds a municipality as six optional strings; IsValid tells an empty record apart from one that
 * carries any data at all.
 */
#nullable enable
namespace Eu.Teltaza.MilleCommons.Beans
{
    public class Comune: ICity
    {
        public string? Nome { get; set; }
        public string? CodiceCatastale { get; set; }
        public string? CodiceIstat { get; set; }
        public string? Provincia { get; set; }
        public string? Cap { get; set; }
        public string? CodiceRegione { get; set; }
        
        public bool IsValid()
        {
            // The checks are ORed and short-circuit, so a record with only Cap set, or only Nome,
            // counts as valid, while all six null or empty gives false.
            if(!string.IsNullOrEmpty(this.Nome)
                || !string.IsNullOrEmpty(this.CodiceCatastale)
                || !string.IsNullOrEmpty(this.CodiceIstat)
                || !string.IsNullOrEmpty(this.Cap)
                || !string.IsNullOrEmpty(this.Provincia)
                || !string.IsNullOrEmpty(this.CodiceRegione))
                return true;
            return false;
        }
    }
}
