using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Eu.Teltaza.MillePatients.ElencoAssistitiServiceReference
{
    [Serializable]
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://DTO.simossSsa.sanita.finanze.it")]
    public class MessageObj
    {
        private string riferimentoField;

        private string codiceMessaggioField;

        private string descrizioneMessaggioField;

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string riferimento
        {
            get
            {
                return riferimentoField;
            }
            set
            {
                riferimentoField = value;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string codiceMessaggio
        {
            get
            {
                return codiceMessaggioField;
            }
            set
            {
                codiceMessaggioField = value;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string descrizioneMessaggio
        {
            get
            {
                return descrizioneMessaggioField;
            }
            set
            {
                descrizioneMessaggioField = value;
            }
        }
    }
}
