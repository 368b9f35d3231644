/*
 * Binds the PARTENZA element for XmlSerializer using the same eleven string children as ARRIVO.
 * Each property reads the child named in its XmlElement attribute, and a child missing from the
 * XML leaves its property null. Changing an ElementName stops existing documents from filling that
 * property.
 */
using System.Xml.Serialization;

namespace Eu.Teltaza.MilleCommons.Beans
{

    /// <summary>
    /// Used only when PARTENZA is the document root. When nested in Trasporto, the element name
    /// comes from that property's XmlElement attribute.
    /// </summary>
    [XmlRoot(ElementName = "PARTENZA")]
    public class PARTENZA
    {

        [XmlElement(ElementName = "tipo")]
        public string Tipo { get; set; }

        [XmlElement(ElementName = "tipo_codice")]
        public string Tipo_codice { get; set; }

        [XmlElement(ElementName = "alias")]
        public string Alias { get; set; }

        [XmlElement(ElementName = "via")]
        public string Via { get; set; }

        [XmlElement(ElementName = "nr")]
        public string Nr { get; set; }

        [XmlElement(ElementName = "cap")]
        public string Cap { get; set; }

        [XmlElement(ElementName = "citta")]
        public string Citta { get; set; }

        [XmlElement(ElementName = "cod_citta")]
        public string Cod_citta { get; set; }

        [XmlElement(ElementName = "prov")]
        public string Prov { get; set; }

        [XmlElement(ElementName = "cod_struttura")]
        public string Cod_struttura { get; set; }

        [XmlElement(ElementName = "telefono")]
        public string Telefono { get; set; }
    }
}
