using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Eu.Teltaza.MillePatients.ElencoAssistitiServiceReference
{
    [Serializable]
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [XmlInclude(typeof(ElencoAssistitiDTO))]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://DTO.simossSsa.sanita.finanze.it")]
    [DebuggerStepThrough]
    public class BustaTS
    {
        private string pwdField;

        private string usernameField;

        private string codiceAslUtenteField;

        private string codiceRegioneUtenteField;

        private string idUtenteRichiedenteField;

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string pwd
        {
            get
            {
                return pwdField;
            }
            set
            {
                pwdField = value;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string username
        {
            get
            {
                return usernameField;
            }
            set
            {
                usernameField = value;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string codiceAslUtente
        {
            get
            {
                return codiceAslUtenteField;
            }
            set
            {
                codiceAslUtenteField = value;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string codiceRegioneUtente
        {
            get
            {
                return codiceRegioneUtenteField;
            }
            set
            {
                codiceRegioneUtenteField = value;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string idUtenteRichiedente
        {
            get
            {
                return idUtenteRichiedenteField;
            }
            set
            {
                idUtenteRichiedenteField = value;
            }
        }
    }
}
