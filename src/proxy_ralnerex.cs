// SOAP 1.1 client of the service: each operation sends the header and the message as text and returns the answer text.
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace proxy_ralnerex
{
    /// <summary>
    /// Callers set Url and any other transport properties before calling. Each method posts a SOAP
    /// 1.1 document and returns the text inside the answer's return element. A SOAP fault comes
    /// back as a thrown SoapException.
    /// </summary>
    [WebServiceBinding(Name = "NfesPortBinding", Namespace = "http://ws.speedgov.com.br/")]
    public class Nfes : SoapHttpClientProtocol
    {
        /// <summary>
        /// Namespace of the request wrapper element and of the response element; header, parameters
        /// and return are unqualified children of them.
        /// </summary>
        private const string NS = "http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd";

        /// <summary>
        /// The first argument is the SOAPAction value. Wrapped style puts a RecepcionarLoteRps
        /// element in NS into the body, with header and parameters as text, so any XML in those
        /// strings is escaped, with &lt; becoming &amp;lt;. Invoke returns the out values, and its
        /// item 0 is the return string.
        /// </summary>
        [SoapDocumentMethod("RecepcionarLoteRps", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return", Form = XmlSchemaForm.Unqualified)]
        public string RecepcionarLoteRps([XmlElement(Form = XmlSchemaForm.Unqualified)] string header, [XmlElement(Form = XmlSchemaForm.Unqualified)] string parameters)
        {
            // The string given to Invoke must equal this C# method's name, because Invoke looks up
            // the method's SOAP attributes by that name.
            return (string)Invoke("RecepcionarLoteRps", new object[] { header, parameters })[0];
        }

        [SoapDocumentMethod("ConsultarLoteRps", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return", Form = XmlSchemaForm.Unqualified)]
        public string ConsultarLoteRps([XmlElement(Form = XmlSchemaForm.Unqualified)] string header, [XmlElement(Form = XmlSchemaForm.Unqualified)] string parameters)
        {
            return (string)Invoke("ConsultarLoteRps", new object[] { header, parameters })[0];
        }

        /// <summary>
        /// The SOAP operation and action are named ConsultarNfsePorRps; renaming them means
        /// changing the attribute, the method name and the Invoke string together.
        /// </summary>
        [SoapDocumentMethod("ConsultarNfsePorRps", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return", Form = XmlSchemaForm.Unqualified)]
        public string ConsultarNfsePorRps([XmlElement(Form = XmlSchemaForm.Unqualified)] string header, [XmlElement(Form = XmlSchemaForm.Unqualified)] string parameters)
        {
            return (string)Invoke("ConsultarNfsePorRps", new object[] { header, parameters })[0];
        }

        [SoapDocumentMethod("ConsultarNfse", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return", Form = XmlSchemaForm.Unqualified)]
        public string ConsultarNfse([XmlElement(Form = XmlSchemaForm.Unqualified)] string header, [XmlElement(Form = XmlSchemaForm.Unqualified)] string parameters)
        {
            return (string)Invoke("ConsultarNfse", new object[] { header, parameters })[0];
        }
    }
}
