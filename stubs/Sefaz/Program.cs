// Stand-in for SEFAZ-SP's NF-e web services NfeStatusServico2 and CadConsultaCadastro2: answers
// their SOAP 1.2 requests over plain HTTP on the prefix given as its argument, each answer built
// from the request, the taxpayers read from cadastro.xml.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Sefaz
{
	class Program
	{
		static readonly XNamespace soap = "http://www.w3.org/2003/05/soap-envelope";
		static readonly XNamespace nfe = "http://www.portalfiscal.inf.br/nfe";
		static readonly XNamespace wsdlStatus = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico2";
		static readonly XNamespace wsdlCadastro = "http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro2";

		static void Main(string[] args)
		{
			// Exemplo: http://127.0.0.1:18035/
			HttpListener ouvinte = new HttpListener();
			// Listens on plain HTTP and checks no client certificate, unlike the SEFAZ web
			// services, which accept requests only over HTTPS with the caller's digital
			// certificate.
			ouvinte.Prefixes.Add(args[0]);
			ouvinte.Start();
			Console.WriteLine("SEFAZ (stand-in) em " + args[0]);
			while (true)
			{
				HttpListenerContext contexto = ouvinte.GetContext();
				try
				{
					Responde(contexto);
				}
				catch (Exception ex)
				{
					contexto.Response.StatusCode = 500;
					Escreve(contexto.Response, "text/plain; charset=utf-8", ex.Message);
				}
			}
		}

		static void Responde(HttpListenerContext contexto)
		{
			XDocument pedido = XDocument.Load(contexto.Request.InputStream);
			XElement cabecalho = pedido.Descendants().First(e => e.Name.LocalName == "nfeCabecMsg");
			XElement dados = pedido.Descendants().First(e => e.Name.LocalName == "nfeDadosMsg").Elements().First();
			string agora = DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");

			XElement resultado;
			switch (contexto.Request.Url.AbsolutePath.ToLowerInvariant())
			{
				case "/ws/nfestatusservico2.asmx":
					// Always answers cStat 107, unlike the real service, whose status reply
					// reflects its actual state.
					resultado = new XElement(wsdlStatus + "nfeStatusServicoNF2Result",
						new XElement(nfe + "retConsStatServ", new XAttribute("versao", "3.10"),
							new XElement(nfe + "tpAmb", (string)dados.Element(nfe + "tpAmb")),
							new XElement(nfe + "verAplic", "SP_NFE_STUB"),
							new XElement(nfe + "cStat", "107"),
							new XElement(nfe + "xMotivo", "Servico em Operacao"),
							new XElement(nfe + "cUF", (string)dados.Element(nfe + "cUF")),
							new XElement(nfe + "dhRecbto", agora)));
					break;
				case "/ws/cadconsultacadastro2.asmx":
					XElement consulta = dados.Element(nfe + "infCons");
					string cnpj = (string)consulta.Element(nfe + "CNPJ");
					XElement contribuinte = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cadastro.xml"))
						.Root.Elements(nfe + "infCad").FirstOrDefault(c => (string)c.Element(nfe + "CNPJ") == cnpj);
					resultado = new XElement(wsdlCadastro + "consultaCadastro2Result",
						new XElement(nfe + "retConsCad", new XAttribute("versao", "2.00"),
							new XElement(nfe + "infCons",
								new XElement(nfe + "verAplic", "SP_NFE_STUB"),
								new XElement(nfe + "cStat", contribuinte != null ? "111" : "259"),
								new XElement(nfe + "xMotivo", contribuinte != null ? "Consulta cadastro com uma ocorrencia"
									: "Rejeicao: CNPJ da consulta nao cadastrado como contribuinte na UF"),
								new XElement(nfe + "UF", (string)consulta.Element(nfe + "UF")),
								new XElement(nfe + "CNPJ", cnpj),
								new XElement(nfe + "dhCons", agora),
								new XElement(nfe + "cUF", (string)cabecalho.Elements().First(e => e.Name.LocalName == "cUF")),
								contribuinte)));
					break;
				default:
					contexto.Response.StatusCode = 404;
					Escreve(contexto.Response, "text/plain; charset=utf-8", "Servico desconhecido");
					return;
			}

			XElement envelope = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap12", soap),
				new XElement(soap + "Header", cabecalho),
				new XElement(soap + "Body", resultado));
			Escreve(contexto.Response, "application/soap+xml; charset=utf-8", envelope.ToString(SaveOptions.DisableFormatting));
		}

		static void Escreve(HttpListenerResponse resposta, string tipo, string texto)
		{
			byte[] corpo = Encoding.UTF8.GetBytes(texto);
			resposta.ContentType = tipo;
			resposta.ContentLength64 = corpo.Length;
			resposta.OutputStream.Write(corpo, 0, corpo.Length);
			resposta.Close();
		}
	}
}
