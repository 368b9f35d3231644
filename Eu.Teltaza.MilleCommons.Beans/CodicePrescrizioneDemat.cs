/*
 * Pairs a code with its code type as strings. The empty constructor leaves both null, and the
 * other assigns both in parameter order.
 */
namespace Eu.Teltaza.MilleCommons.Beans
{
    public class CodicePrescrizioneDemat
    {
        public string Codice { get; set; }
        public string Tipo_codice { get; set; }

        public CodicePrescrizioneDemat() { }

        public CodicePrescrizioneDemat(string codice, string tipo_codice)
        {
            this.Codice = codice;
            this.Tipo_codice = tipo_codice;
        }
    }

}
