/*
 * Binds the RIFERIMENTO element: two string children plus a valore_prescrizione child, which
 * XmlSerializer reads into Valore_prescrizione and on down to Trasporto.
 */
using System.Xml.Serialization;

namespace Eu.Teltaza.MilleCommons.Beans
{

    [XmlRoot(ElementName = "RIFERIMENTO")]
    public class RIFERIMENTO
    {

        [XmlElement(ElementName = "codice_mw_prescrizione")]
        public string Codice_mw_prescrizione { get; set; }

        [XmlElement(ElementName = "nome_prescrizione")]
        public string Nome_prescrizione { get; set; }

        [XmlElement(ElementName = "valore_prescrizione")]
        public Valore_prescrizione Valore_prescrizione { get; set; }
    }

}
