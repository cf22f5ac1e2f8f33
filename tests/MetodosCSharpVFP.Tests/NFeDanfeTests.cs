/*
 * Runs the four NFeDanfe readers over the nfe.xml in the test output folder, once passing its path
 * and once its text, and expects identical results. Attributes, duplicates and invoices are
 * compared as whole strings. Item details are parsed and checked field by field. A document
 * lacking those elements must give empty strings.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MetodosCSharpVFP;
using Xunit;

namespace MetodosCSharpVFP.Tests
{
	/// <summary>
	/// Os quatro leitores sobre nfe.xml, lido como arquivo (TipoXML 1) e como texto (TipoXML 2).
	/// </summary>
	public class NFeDanfeTests
	{
		static string Xml(int tipoXML)
		{
			string arquivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "nfe.xml");
			// TipoXML 1 passes the file path; any other value passes the file's content, which the
			// tests use with 2.
			return tipoXML == 1 ? arquivo : File.ReadAllText(arquivo);
		}

		[Theory, InlineData(1), InlineData(2)]
		public void AtributosNFe(int tipoXML)
		{
			Assert.Equal("<VFPData><infNFe><Id>NFe35150100000000000191550010000000011000000010</Id><versao>3.10</versao></infNFe></VFPData>",
				new NFeDanfe().AtributosNFe(Xml(tipoXML), tipoXML));
		}

		[Theory, InlineData(1), InlineData(2)]
		public void DetalhesNFe(int tipoXML)
		{
			// The result is one root element holding a DetalheNFe child per item, and nfe.xml has
			// two items.
			XElement[] itens = XElement.Parse(new NFeDanfe().DetalhesNFe(Xml(tipoXML), tipoXML)).Elements("DetalheNFe").ToArray();
			Assert.Equal(2, itens.Length);
			Assert.Equal("001", (string)itens[0].Element("cProd"));
			Assert.Equal("10.0000", (string)itens[0].Element("qCom"));
			Assert.Equal("00", (string)itens[0].Element("CST"));
			Assert.Equal("4.50", (string)itens[0].Element("vICMS"));
			Assert.Equal("2.50", (string)itens[0].Element("vIPI"));
			Assert.Equal("10.00", (string)itens[0].Element("pIPI"));
			Assert.Equal("LOTE 42", (string)itens[0].Element("infAdProd"));
			Assert.Equal("1", (string)itens[1].Element("orig"));
			Assert.Equal("102", (string)itens[1].Element("CST"));
			Assert.Equal("0.00", (string)itens[1].Element("vBC"));
			Assert.Equal("0.00", (string)itens[1].Element("vIPI"));
			// An item without infAdProd gets no such child at all, rather than an empty one.
			Assert.Null(itens[1].Element("infAdProd"));
		}

		[Theory, InlineData(1), InlineData(2)]
		public void Duplicatas(int tipoXML)
		{
			Assert.Equal("<Duplicatas><dup><nDup>001</nDup><dVenc>2015-02-01</dVenc><vDup>13.50</vDup></dup>"
				+ "<dup><nDup>002</nDup><dVenc>2015-03-01</dVenc><vDup>13.50</vDup></dup></Duplicatas>",
				new NFeDanfe().Duplicatas(Xml(tipoXML), tipoXML));
		}

		[Theory, InlineData(1), InlineData(2)]
		public void Faturas(int tipoXML)
		{
			Assert.Equal("<Faturas><fat><nFat>1001</nFat><vOrig>27.00</vOrig><vLiq>27.00</vLiq></fat></Faturas>",
				new NFeDanfe().Faturas(Xml(tipoXML), tipoXML));
		}

		[Fact]
		public void Sem_o_elemento_retorna_vazio()
		{
			string semElementos = "<nfeProc xmlns=\"http://www.portalfiscal.inf.br/nfe\"><NFe /></nfeProc>";
			NFeDanfe danfe = new NFeDanfe();
			// NFe is present but empty, so none of the elements these three readers look for
			// exist. DetalhesNFe is not checked for this case.
			Assert.Equal("", danfe.AtributosNFe(semElementos, 2));
			Assert.Equal("", danfe.Duplicatas(semElementos, 2));
			Assert.Equal("", danfe.Faturas(semElementos, 2));
		}
	}
}
