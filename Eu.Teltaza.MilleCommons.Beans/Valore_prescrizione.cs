/*
 * Wraps the optional Trasporto child of valore_prescrizione. If that child is absent, the property
 * stays null.
 */
using System.Xml.Serialization;

namespace Eu.Teltaza.MilleCommons.Beans
{

    [XmlRoot(ElementName = "valore_prescrizione")]
    public class Valore_prescrizione
    {

        [XmlElement(ElementName = "Trasporto")]
        public Trasporto Trasporto { get; set; }
    }
}
