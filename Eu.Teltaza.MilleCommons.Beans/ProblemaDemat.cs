/*
 * Holds one problem entry as four strings: an id attribute, two ICD-9 code fields and a name.
 */
namespace Eu.Teltaza.MilleCommons.Beans
{
    public class ProblemaDemat
    {
        public string Attribute_io_id_problema { get; set; }
        public string Codice_icd9_cm { get; set; }
        public string Codice_icd9_sintetico { get; set; }
        public string Nome_problema { get; set; }
    }
}
