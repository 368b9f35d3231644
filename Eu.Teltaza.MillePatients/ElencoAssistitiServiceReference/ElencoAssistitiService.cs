using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Eu.Teltaza.MilleCommons.Utility;

namespace Eu.Teltaza.MillePatients.ElencoAssistitiServiceReference
{
    /// <summary>
    /// Proxy del servizio MEF ElencoAssistiti (elenco degli assistiti del medico)
    /// </summary>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ElencoAssistitiSoapBinding", Namespace = "http://elencoassistiti.auxservices.mir.sanita.finanze.it")]
    [XmlInclude(typeof(BustaTS))]
    public class ElencoAssistitiService : BasicAuthSoapHttpClientProtocol
    {
        [SoapDocumentMethod("", RequestNamespace = "http://elencoassistiti.auxservices.mir.sanita.finanze.it", ResponseNamespace = "http://elencoassistiti.auxservices.mir.sanita.finanze.it", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("visualizzaElencoAssistitiReturn", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public ElencoAssistitiDTO visualizzaElencoAssistiti([XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)] ElencoAssistitiDTO elencoAssistitiIn)
        {
            object[] results = Invoke("visualizzaElencoAssistiti", new object[] { elencoAssistitiIn });
            return (ElencoAssistitiDTO)results[0];
        }
    }
}
