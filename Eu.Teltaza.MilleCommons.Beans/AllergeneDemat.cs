/*
 * Holds one allergen entry as three strings (oid, code, value), filled through the constructor or
 * set one property at a time.
 */
namespace Eu.Teltaza.MilleCommons.Beans
{
    public class AllergeneDemat
    {
        public string Oid { get; set; }
        public string Codice { get; set; }
        public string Valore { get; set; }

        /// <summary>
        /// Leaves all three properties null.
        /// </summary>
        public AllergeneDemat() { }

        public AllergeneDemat(string oid, string codice, string valore)
        {
            this.Oid = oid;
            this.Codice = codice;
            this.Valore = valore;
        }
    }
}
