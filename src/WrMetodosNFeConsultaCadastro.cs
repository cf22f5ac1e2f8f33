/*
 * Client for the SEFAZ taxpayer-registry query over SOAP 1.2. The caller fills nfeCabecMsgValue,
 * passes the query as an XmlNode and gets the consultaCadastro2Result element back as an XmlNode.
 * Because the header is InOut, it is sent with the request and replaced by the header of the
 * response. The bare literal style puts nfeDadosMsg directly into the SOAP body, in the wsdl
 * namespace. The address comes from the inherited Url property, which this class does not set.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

namespace MetodosCSharpVFP.WrMetodosNFeConsultaCadastro
{
	/// <summary>
	/// Proxy SOAP 1.2 do serviço CadConsultaCadastro2 da SEFAZ, com os membros que NFe usa.
	/// </summary>
	[WebServiceBinding(Name = "CadConsultaCadastro2Soap12", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro2")]
	public class CadConsultaCadastro2 : SoapHttpClientProtocol
	{
		public nfeCabecMsg nfeCabecMsgValue;

		public CadConsultaCadastro2()
		{
			// The base class otherwise speaks SOAP 1.1, whose envelope namespace and content type
			// do not match this SOAP 1.2 binding.
			this.SoapVersion = SoapProtocolVersion.Soap12;
		}

		[SoapHeader("nfeCabecMsgValue", Direction = SoapHeaderDirection.InOut)]
		[SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro2/consultaCadastro2", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
		[return: XmlElement("consultaCadastro2Result", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro2")]
		public XmlNode consultaCadastro2([XmlElement(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro2")] XmlNode nfeDadosMsg)
		{
			// Invoke serializes the argument and header according to the attributes above; index 0
			// of its results is the deserialized result element.
			object[] results = this.Invoke("consultaCadastro2", new object[] { nfeDadosMsg });
			return (XmlNode)results[0];
		}
	}

	#region Cabeçalho
	[XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro2")]
	[XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro2", IsNullable = false)]
	public class nfeCabecMsg : SoapHeader
	{
		public string cUF;
		public string versaoDados;
	}
	#endregion
}
