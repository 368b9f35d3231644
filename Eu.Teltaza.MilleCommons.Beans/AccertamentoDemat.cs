/*
 * A plain property bag meant for XmlSerializer, made of auto-properties for codes, descriptions,
 * flags, nested objects and an allergen list. The only logic is a pair of properties that turn a
 * free-form key/value list into one XML element and back. When serializing, XmlSerializer reads
 * the AdditionalFieldsXml getter and writes its result. When deserializing, it hands over an input
 * element that matches no other member through the AdditionalFieldsXml setter, and that setter
 * rebuilds AdditionalFields.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Eu.Teltaza.MilleCommons.Beans 
{
    /// <summary>
    /// Every member is a public get/set auto-property and there is no explicit constructor, so the
    /// serializer can create the object and fill it. Reference-typed properties stay null until
    /// they are assigned or read from XML.
    /// </summary>
    public class AccertamentoDemat
    {        
        /// <summary>
        /// The int counts default to 0 and the bool flags to false when absent, and the class does
        /// not check them against each other.
        /// </summary>
        public int Quantita_da_riga_impegnativa
        {
            get;
            set;
        }

        public int Sedute_da_riga_impegnativa 
        { 
            get;
            set;
        }
        public string Attribute_io_id_problema
        {
            get;
            set;
        }
        public bool IsVaria
        {
            get;
            set;
        }

        public bool IsTrasporto
        {
            get;
            set;
        }

        public bool IsPrelievo
        {
            get;
            set;
        }

        public bool IsTracciante
        {
            get;
            set;
        }

        public string Codice_giustificazione_prescrizione
        {
            get;
            set;
        }

        public string Codice_aggiuntivo
        {
            get;
            set;
        }

        public string Codice_nomenclatore_tariffario
        {
            get;
            set;
        }

        public string Descrizione_nomenclatore_tariffario
        {
            get;
            set;
        }

        public string Prelievo 
        { 
            get; 
            set; 
        }
        public string Nome_prescrizione
        {
            get;
            set;
        }
        public string Nota_accertamento 
        { 
            get; 
            set; 
        }
        public string Annotazione_accertamento
        {
            get;
            set;
        }

        public string Codice_prescrivibilita
        {
            get;
            set;
        }
        /// <summary>
        /// Durata_mesi, Numero_cicli, Max_cicli and the Tempistica values are held as strings, so
        /// no parsing or range check happens here and consumers must parse them themselves.
        /// </summary>
        public string Durata_mesi
        {
            get; 
            set; 
        }
        public string Codice_kr
        {
            get; 
            set; 
        }
        public string Ctrl 
        { 
            get; 
            set; 
        }
        public string Pngla 
        { 
            get; 
            set; 
        }
        public string Codice_mw_prescrizione
        {
            get;
            set;
        }
        public string Codice_mw_tipo_prescrizione 
        { 
            get; 
            set;
        }

        public string Lista_priorita 
        { 
            get; 
            set;
        }

        public string Tipo_ciclo
        {
            get;
            set;
        }
        public string Numero_cicli
        {
            get;
            set;
        }

        public string Max_cicli
        {
            get;
            set;
        }
        public string Tempistica_min
        {
            get;
            set;
        }
        public string Tempistica_max
        {
            get;
            set;
        }
        public string Tempistica_tipo
        {
            get;
            set;
        }

        public string Oncologica_stadiazione_code
        {
            get;
            set;
        }

        public string Oncologica_stadiazione_value
        {
            get;
            set;
        }

        public string Oncologica_finalita_code
        {
            get;
            set;
        }

        public string Oncologica_finalita_value
        {
            get;
            set;
        }

        public string Oncologica_mutazione_code
        {
            get;
            set;
        }

        public string Oncologica_mutazione_value
        {
            get;
            set;
        }

        public string Oncologica_t_code
        {
            get;
            set;
        }

        public string Oncologica_t_value
        {
            get;
            set;
        }

        public string Oncologica_n_code
        {
            get;
            set;
        }

        public string Oncologica_n_value
        {
            get;
            set;
        }

        public string Oncologica_m_code
        {
            get;
            set;
        }

        public string Oncologica_m_value
        {
            get;
            set;
        }

        public string Oncologica_linea_code
        {
            get;
            set;
        }

        public string Oncologica_linea_value
        {
            get;
            set;
        }
        public string Oncologica_t_oid
        {
            get;
            set;
        }

        public string Oncologica_n_oid
        {
            get;
            set;
        }

        public string Oncologica_m_oid
        {
            get;
            set;
        }

        public string Oncologica_linea_oid
        {
            get;
            set;
        }

        public string Oncologica_finalita_oid
        {
            get;
            set;
        }

        public string Oncologica_mutazione_oid
        {
            get;
            set;
        }

        public string Prescrivibilita_nota
        {
            get;
            set;
        }

        public string Prescrivibilita_erogabilita
        {
            get;
            set;
        }

        public string Prescrivibilita_appropriatezza
        {
            get;
            set;
        }

        public string Prescrivibilita_codice1
        {
            get;
            set;
        }

        public string Pai_protocollo
        {
            get;
            set;
        }

        public string Pai_procedura
        {
            get;
            set;
        }

        public CodicePrescrizioneDemat Codice_prescrizione
        {
            get;
            set;
        }

        public List<AllergeneDemat> Allergeni
        {
            get;
            set;
        }

        public Trasporto Trasporto
        {
            get;
            set;
        }

        public bool IsTelevisita
        {
            get;
            set;
        }

        /// <summary>
        /// KeyValuePair has read-only Key and Value, so XmlSerializer cannot round-trip this list
        /// directly; it is kept out of serialization and travels through AdditionalFieldsXml
        /// instead.
        /// </summary>
        [XmlIgnore]
        public List<KeyValuePair<string, string>> AdditionalFields
        {
            get;
            set;
        }

        /// <summary>
        /// XmlAnyElement makes the getter's element be written as-is, and lets the serializer pass
        /// an otherwise unmatched input element to the setter.
        /// </summary>
        [XmlAnyElement]
        public XmlElement AdditionalFieldsXml
        {
            get
            {
                // A null list produces no element. An empty list produces an empty
                // AdditionalFields element, which reads back as an empty list, not null.
                if (AdditionalFields == null)
                    return null;

                // Each read builds a new XmlDocument, so every call returns a separate element
                // tree owned by that document.
                var doc = new XmlDocument();
                XmlElement root = doc.CreateElement("AdditionalFields");

                foreach (var kv in AdditionalFields)
                {
                    // Each key becomes an element name, so it must be a valid XML name; a key such
                    // as "two words" makes CreateElement throw. Duplicate keys are kept as sibling
                    // elements in list order, so [("a","1"),("a","2")] gives
                    // <AdditionalFields><a>1</a><a>2</a></AdditionalFields>.
                    XmlElement field = doc.CreateElement(kv.Key);
                    // InnerText escapes markup characters in the value, so a value like "<x>" is
                    // stored as text and not as child elements.
                    field.InnerText = kv.Value;
                    root.AppendChild(field);
                }

                return root;
            }
            set
            {
                // Only direct child elements are read, and text or comment nodes are skipped. The
                // root's own name is not checked. A nested child flattens to its concatenated
                // text, so <x><y>1</y><z>2</z></x> yields ("x","12"). A null element sets the list
                // to null.
                AdditionalFields = value?.ChildNodes
                    .OfType<XmlElement>()
                    .Select(e => new KeyValuePair<string, string>(e.Name, e.InnerText))
                    .ToList();
            }
        }

    }
}
