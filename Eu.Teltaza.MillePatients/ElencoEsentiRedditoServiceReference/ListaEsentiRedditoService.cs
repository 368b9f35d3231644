using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Eu.Teltaza.MilleCommons.Utility;

namespace Eu.Teltaza.MillePatients.ElencoEsentiRedditoServiceReference
{
    /// <summary>
    /// Proxy del servizio MEF ListaEsentiReddito (esenti per reddito tra gli assistiti del medico autenticato)
    /// </summary>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ListaEsentiRedditoSoapBinding", Namespace = "http://esentireddito.auxservices.mir.sanita.finanze.it")]
    public class ListaEsentiRedditoService : BasicAuthSoapHttpClientProtocol
    {
        [SoapDocumentMethod("", RequestNamespace = "http://esentireddito.auxservices.mir.sanita.finanze.it", ResponseNamespace = "http://esentireddito.auxservices.mir.sanita.finanze.it", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("listaEsentiPerRedditoReturn", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public ListaEsentiRedditoDTO listaEsentiPerReddito()
        {
            object[] results = Invoke("listaEsentiPerReddito", new object[0]);
            return (ListaEsentiRedditoDTO)results[0];
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://dto.esentireddito.auxservices.mir.sanita.finanze.it")]
    public class ListaEsentiRedditoDTO
    {
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string codiceErrore { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string descrizioneErrore { get; set; }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public EsenteRedditoDTO[] assistitiEsenti { get; set; }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://dto.esentireddito.auxservices.mir.sanita.finanze.it")]
    public class EsenteRedditoDTO
    {
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string codiceFiscaleAss { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string cognome { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string nome { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string codiceAsl { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string codiceRegione { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string codiceEsenzione { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public DateTime? dataDa { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public DateTime? dataA { get; set; }
    }
}
