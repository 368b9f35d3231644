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
    public class ElencoAssistitiDTO : BustaTS
    {
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string pinCodeIn { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string codRegMedIn { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string codAslMedIn { get; set; }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ElencoAssistitiRecord[] arrayRecordAssistitiOut { get; set; }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public MessageObj[] listaMessaggi { get; set; }
    }
}
