using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Eu.Teltaza.MillePatients.ElencoAssistitiServiceReference
{
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://elencoassistiti.dto.auxservices.mir.sanita.finanze.it")]
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    public class ElencoAssistitiRecord
    {
        private string codFiscAssField;

        private string cognomeField;

        private string nomeField;

        private string codAslField;

        private string codAslResASLField;

        private string codAslResATField;

        private string codRegField;

        private string codRegResASLField;

        private string codRegResATField;

        private string dataInizioAssistenzaField;

        private string dataFineAssistenzaField;

        private string dataFineAssistenzaSSNField;

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string codFiscAss
        {
            get
            {
                return codFiscAssField;
            }
            set
            {
                codFiscAssField = value;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string cognome
        {
            get
            {
                return cognomeField;
            }
            set
            {
                cognomeField = value;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string nome
        {
            get
            {
                return nomeField;
            }
            set
            {
                nomeField = value;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string codAsl
        {
            get
            {
                return codAslField;
            }
            set
            {
                codAslField = value;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string codAslResASL
        {
            get
            {
                return codAslResASLField;
            }
            set
            {
                codAslResASLField = value;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string codAslResAT
        {
            get
            {
                return codAslResATField;
            }
            set
            {
                codAslResATField = value;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string codReg
        {
            get
            {
                return codRegField;
            }
            set
            {
                codRegField = value;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string codRegResASL
        {
            get
            {
                return codRegResASLField;
            }
            set
            {
                codRegResASLField = value;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string codRegResAT
        {
            get
            {
                return codRegResATField;
            }
            set
            {
                codRegResATField = value;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string dataInizioAssistenza
        {
            get
            {
                return dataInizioAssistenzaField;
            }
            set
            {
                dataInizioAssistenzaField = value;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string dataFineAssistenza
        {
            get
            {
                return dataFineAssistenzaField;
            }
            set
            {
                dataFineAssistenzaField = value;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string dataFineAssistenzaSSN
        {
            get
            {
                return dataFineAssistenzaSSNField;
            }
            set
            {
                dataFineAssistenzaSSNField = value;
            }
        }
    }
}
