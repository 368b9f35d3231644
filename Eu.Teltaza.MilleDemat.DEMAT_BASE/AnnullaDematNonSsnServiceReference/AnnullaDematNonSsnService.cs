using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Eu.Teltaza.MilleCommons.Utility;

namespace Eu.Teltaza.MilleDemat.AnnullaDematNonSsnServiceReference
{
    /// <summary>
    /// Proxy del servizio MEF demAnnullaPrescrittoRicettaBianca (annullamento di una ricetta bianca dematerializzata, non SSN)
    /// </summary>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "DemAnnullaPrescrittoRicettaBiancaSoapBinding", Namespace = "http://annullaprescrittoricettabianca.wsdl.dem.sanita.finanze.it")]
    public class DemAnnullaPrescrittoRicettaBiancaService : BasicAuthSoapHttpClientProtocol
    {
        [SoapDocumentMethod("", RequestNamespace = "http://annullaprescrittoricettabianca.wsdl.dem.sanita.finanze.it", ResponseNamespace = "http://annullaprescrittoricettabianca.wsdl.dem.sanita.finanze.it", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("AnnullaPrescrittoRicettaBiancaRicevuta", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public AnnullaPrescrittoRicettaBiancaRicevuta annullaPrescrittoRicettaBianca([XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] AnnullaPrescrittoRicettaBiancaRichiesta AnnullaPrescrittoRicettaBiancaRichiesta)
        {
            object[] results = Invoke("annullaPrescrittoRicettaBianca", new object[] { AnnullaPrescrittoRicettaBiancaRichiesta });
            return (AnnullaPrescrittoRicettaBiancaRicevuta)results[0];
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://annullaprescrittoricettabiancarichiesta.xsd.dem.sanita.finanze.it")]
    public class AnnullaPrescrittoRicettaBiancaRichiesta
    {
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string pinCode { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string codicePaziente { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string cfMedico { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string nrbe { get; set; }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://annullaprescrittoricettabiancaricevuta.xsd.dem.sanita.finanze.it")]
    public class AnnullaPrescrittoRicettaBiancaRicevuta
    {
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string nrbe { get; set; }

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
    [XmlType(Namespace = "http://annullaprescrittoricettabiancaricevuta.xsd.dem.sanita.finanze.it")]
    public class ErroreRicetta
    {
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string codEsito { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string esito { get; set; }
    }
}
