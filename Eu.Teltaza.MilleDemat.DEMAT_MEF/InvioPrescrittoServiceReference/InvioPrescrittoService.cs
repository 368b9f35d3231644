using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Eu.Teltaza.MilleCommons.Utility;

namespace Eu.Teltaza.MilleDemat.InvioPrescrittoServiceReference
{
    /// <summary>
    /// Proxy del servizio MEF demInvioPrescritto (invio di una ricetta dematerializzata SSN)
    /// </summary>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "DemInvioPrescrittoSoapBinding", Namespace = "http://invioprescritto.wsdl.dem.sanita.finanze.it")]
    public class DemInvioPrescrittoService : BasicAuthSoapHttpClientProtocol
    {
        [SoapDocumentMethod("", RequestNamespace = "http://invioprescritto.wsdl.dem.sanita.finanze.it", ResponseNamespace = "http://invioprescritto.wsdl.dem.sanita.finanze.it", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("InvioPrescrittoRicevuta", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public InvioPrescrittoRicevuta invioPrescritto([XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] InvioPrescrittoRichiesta InvioPrescrittoRichiesta)
        {
            object[] results = Invoke("invioPrescritto", new object[] { InvioPrescrittoRichiesta });
            return (InvioPrescrittoRicevuta)results[0];
        }
    }

    /// <summary>
    /// Proxy del servizio MEF demInvioPrescrittoRicettaBianca (invio di una ricetta bianca dematerializzata, non SSN)
    /// </summary>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "DemInvioPrescrittoRicettaBiancaSoapBinding", Namespace = "http://invioprescrittoricettabianca.wsdl.dem.sanita.finanze.it")]
    public class DemInvioPrescrittoRicettaBiancaService : BasicAuthSoapHttpClientProtocol
    {
        [SoapDocumentMethod("", RequestNamespace = "http://invioprescrittoricettabianca.wsdl.dem.sanita.finanze.it", ResponseNamespace = "http://invioprescrittoricettabianca.wsdl.dem.sanita.finanze.it", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("InvioPrescrittoRicettaBiancaRicevuta", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public InvioPrescrittoRicettaBiancaRicevuta invioPrescrittoRicettaBianca([XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] InvioPrescrittoRichiesta InvioPrescrittoRicettaBiancaRichiesta)
        {
            object[] results = Invoke("invioPrescrittoRicettaBianca", new object[] { InvioPrescrittoRicettaBiancaRichiesta });
            return (InvioPrescrittoRicettaBiancaRicevuta)results[0];
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://invioprescrittorichiesta.xsd.dem.sanita.finanze.it")]
    public class InvioPrescrittoRichiesta
    {
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string pinCode { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string cfMedico1 { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string cfMedico2 { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string codRegione { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string codASLAo { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string codStruttura { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string codiceAss { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string cognNome { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string indirizzo { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string tipoPrescrizione { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string tipoRicetta { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string priorita { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string codEsenzione { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string nonEsente { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string dataCompilazione { get; set; }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("DettaglioPrescrizione", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DettaglioPrescrizione[] ElencoDettagliPrescrizioni { get; set; }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://invioprescrittorichiesta.xsd.dem.sanita.finanze.it")]
    public class DettaglioPrescrizione
    {
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string codProdPrest { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string descrProdPrest { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string quantita { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string codNota { get; set; }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://invioprescrittoricevuta.xsd.dem.sanita.finanze.it")]
    public class InvioPrescrittoRicevuta
    {
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string nre { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string codAutenticazione { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string codEsitoInserimento { get; set; }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("Errore", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ErroreRicetta[] elencoErrori { get; set; }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://invioprescrittoricevuta.xsd.dem.sanita.finanze.it")]
    public class InvioPrescrittoRicettaBiancaRicevuta
    {
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string nrbe { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string pinNrbe { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string codEsitoInserimento { get; set; }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("Errore", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ErroreRicetta[] elencoErrori { get; set; }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://invioprescrittoricevuta.xsd.dem.sanita.finanze.it")]
    public class ErroreRicetta
    {
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string codEsito { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string esito { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string tipoErrore { get; set; }
    }
}
