/*
 * Binds the Trasporto element reached from valore_prescrizione. It has six plain string children
 * (motivo, condizioni, each with a _codice form, plus andata_ritorno and ripetibilita) and two
 * nested endpoint objects, PARTENZA and ARRIVO. A missing child leaves its property null.
 */
using System.Xml.Serialization;

namespace Eu.Teltaza.MilleCommons.Beans
{

    [XmlRoot(ElementName = "Trasporto")]
    public class Trasporto
    {

        [XmlElement(ElementName = "motivo")]
        public string Motivo { get; set; }

        [XmlElement(ElementName = "motivo_codice")]
        public string Motivo_codice { get; set; }

        [XmlElement(ElementName = "condizioni")]
        public string Condizioni { get; set; }

        [XmlElement(ElementName = "condizioni_codice")]
        public string Condizioni_codice { get; set; }

        [XmlElement(ElementName = "andata_ritorno")]
        public string Andata_ritorno { get; set; }

        [XmlElement(ElementName = "ripetibilita")]
        public string Ripetibilita { get; set; }

        /// <summary>
        /// This ElementName, not the XmlRoot on PARTENZA, sets the nested element's name.
        /// </summary>
        [XmlElement(ElementName = "PARTENZA")]
        public PARTENZA PARTENZA { get; set; }

        [XmlElement(ElementName = "ARRIVO")]
        public ARRIVO ARRIVO { get; set; }
    }
}
