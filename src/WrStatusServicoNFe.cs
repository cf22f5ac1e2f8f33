/*
 * Client for the SEFAZ service-status query over SOAP 1.2. The caller sets nfeCabecMsgValue and
 * the inherited Url, then passes the status request as an XmlNode to nfeStatusServicoNF2. The
 * nfeStatusServicoNF2Result element comes back as an XmlNode. The InOut header is overwritten with
 * the one the server returns.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

namespace MetodosCSharpVFP.WrStatusServicoNFe
{
	/// <summary>
	/// Proxy SOAP 1.2 do serviço NfeStatusServico2 da SEFAZ, com os membros que NFe usa.
	/// </summary>
	[WebServiceBinding(Name = "NfeStatusServico2Soap12", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico2")]
	public class NfeStatusServico2 : SoapHttpClientProtocol
	{
		public nfeCabecMsg nfeCabecMsgValue;

		public NfeStatusServico2()
		{
			// Without this the request would go out as SOAP 1.1, which the Soap12 binding named
			// above does not accept.
			this.SoapVersion = SoapProtocolVersion.Soap12;
		}

		[SoapHeader("nfeCabecMsgValue", Direction = SoapHeaderDirection.InOut)]
		[SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico2/nfeStatusServicoNF2", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
		[return: XmlElement("nfeStatusServicoNF2Result", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico2")]
		public XmlNode nfeStatusServicoNF2([XmlElement(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico2")] XmlNode nfeDadosMsg)
		{
			// The single result comes back at index 0, already mapped by the return XmlElement
			// attribute.
			object[] results = this.Invoke("nfeStatusServicoNF2", new object[] { nfeDadosMsg });
			return (XmlNode)results[0];
		}
	}

	#region Cabeçalho
	[XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico2")]
	[XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico2", IsNullable = false)]
	public class nfeCabecMsg : SoapHeader
	{
		public string cUF;
		public string versaoDados;
	}
	#endregion
}
