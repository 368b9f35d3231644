using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Eu.Teltaza.MilleCommons.Utility;

namespace Eu.Teltaza.MilleDemat.AnnullaDematServiceReference
{
    /// <summary>
    /// Proxy del servizio MEF demAnnullaPrescritto (annullamento di una ricetta dematerializzata SSN)
    /// </summary>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "DemAnnullaPrescrittoSoapBinding", Namespace = "http://annullaprescritto.wsdl.dem.sanita.finanze.it")]
    public class DemAnnullaPrescrittoService : BasicAuthSoapHttpClientProtocol
    {
        [SoapDocumentMethod("", RequestNamespace = "http://annullaprescritto.wsdl.dem.sanita.finanze.it", ResponseNamespace = "http://annullaprescritto.wsdl.dem.sanita.finanze.it", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("AnnullaPrescrittoRicevuta", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public AnnullaPrescrittoRicevuta annullaPrescritto([XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] AnnullaPrescrittoRichiesta AnnullaPrescrittoRichiesta)
        {
            object[] results = Invoke("annullaPrescritto", new object[] { AnnullaPrescrittoRichiesta });
            return (AnnullaPrescrittoRicevuta)results[0];
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://annullaprescrittorichiesta.xsd.dem.sanita.finanze.it")]
    public class AnnullaPrescrittoRichiesta
    {
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string pinCode { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string nre { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string cfMedico { get; set; }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://annullaprescrittoricevuta.xsd.dem.sanita.finanze.it")]
    public class AnnullaPrescrittoRicevuta
    {
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string nre { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string codEsitoAnnullamento { get; set; }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("Errore", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ErroreRicetta[] elencoErrori { get; set; }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://annullaprescrittoricevuta.xsd.dem.sanita.finanze.it")]
    public class ErroreRicetta
    {
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string codEsito { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string esito { get; set; }
    }
}
