/*
 * Reads an NFe XML and returns parts of it as XML strings for a COM client. TipoXML 1 means a file
 * path or URL; any other value means XML text. AtributosNFe pulls the Id and versao attributes of
 * infNFe elements. DetalhesNFe serializes a DetalheNFe table built by GeraDsProd, with one row per
 * prod element plus the tax and extra-info siblings that follow it. Duplicatas and Faturas strip
 * namespaces with RemoveAllNamespaces, then wrap each dup or fat element's inner XML. Each method
 * loads its own XmlDocument, so calls share no state, and AtributosNFe, Duplicatas and Faturas
 * return an empty string when nothing matches.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Linq;
using System.Text;

namespace MetodosCSharpVFP
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("MetodosCSharpVFP.NFeDanfe")]
    [ComVisible(true)]
    public class NFeDanfe
    {
		#region Arquivo A1
		[Description("Retorna uma string XML com as informações dos atributos da NFe a partir de um 1-arquivo ou 2-string XML de uma NFe válida")]
        public string AtributosNFe(string XML, int TipoXML)
        {
			XmlDocument oXmlNFe = new XmlDocument();
			
			// Load treats the argument as a path or URL, and LoadXml parses it as text. Either
			// throws on malformed input, and nothing in this method catches it.
			if (TipoXML == 1)
			{
				oXmlNFe.Load(XML);
			}
			else
			{
				oXmlNFe.LoadXml(XML);
			}
			
			StringBuilder m_Ret = new StringBuilder();
            
			m_Ret.Append("<VFPData>");
			m_Ret.Append("<infNFe>");
			bool bRetorno = false;
			
			// XPath needs a prefix bound to the NFe namespace; an unprefixed //infNFe would not
			// match elements in that namespace.
			XmlNamespaceManager namespaceManager = new XmlNamespaceManager(oXmlNFe.NameTable);
			namespaceManager.AddNamespace("NFe", @"http://www.portalfiscal.inf.br/nfe");
			
			// Several infNFe elements add consecutive Id and versao pairs inside the single infNFe
			// wrapper. Each match must carry both attributes: a missing one makes the indexer
			// return null, and reading Value throws NullReferenceException.
			foreach (XmlNode o in oXmlNFe.SelectNodes("//NFe:infNFe",namespaceManager))
			{
				m_Ret.AppendFormat("<Id>{0}</Id>", o.Attributes["Id"].Value);
				m_Ret.AppendFormat("<versao>{0}</versao>", o.Attributes["versao"].Value);

				bRetorno = true;
			}

			// Example: one match with Id A and versao 4.00 gives
			// <VFPData><infNFe><Id>A</Id><versao>4.00</versao></infNFe></VFPData>. With no match,
			// the opening tags already appended are discarded and an empty string is returned.
			if (bRetorno == true)
            {
				m_Ret.Append("</infNFe>");
				m_Ret.Append("</VFPData>");
			}
			else
			{
				m_Ret.Clear();
				m_Ret.Append("");
			}
			return m_Ret.ToString();			
		}
		#endregion

		#region Arquivo Detalhes
		[Description("Retorna uma string XML com os detalhes da NFe a partir de um 1-arquivo ou 2-string XML de uma NFe válida")]
		public string DetalhesNFe(string XML, int TipoXML)
		{
			try
			{
				// The table name matches the one created in GeraDsProd. The table exists even when
				// the NFe has no prod elements, and then the written XML holds no rows.
				DataTable oTb = GeraDsProd(XML,TipoXML).Tables["DetalheNFe"];
				MemoryStream memStream = new MemoryStream();
				// The true argument (writeHierarchy) also writes any child tables; no schema is
				// written, only the rows.
				oTb.WriteXml(memStream, true);
				// Rewinds to the start of what WriteXml wrote; without this, ReadToEnd would start
				// at the end of the stream and return an empty string.
				memStream.Seek(0, SeekOrigin.Begin);

                StreamReader reader = new StreamReader(memStream);
                
                string myStr = reader.ReadToEnd();

                memStream.Dispose();
                
                return myStr;
			}
			catch (Exception ex)
			{
				// Only the message is passed on; the original exception type and stack trace are
				// lost.
				throw new Exception(ex.Message);
			}
			
		}

        #region GeraDs
        /// <summary>
        /// Builds a DataSet holding one table, DetalheNFe, with 21 untyped columns and one row for
        /// every prod element found anywhere in the document. caminhoXml is a path or XML text,
        /// chosen by TipoXML as in the other methods.
        /// </summary>
        private DataSet GeraDsProd(string caminhoXml, int TipoXML)
        {
            DataSet dataSet = new DataSet();
            DataTable tableItens = new DataTable("DetalheNFe");
            XmlDocument documentNFe = new XmlDocument();
            try
            {
				if (TipoXML == 1)
				{
					documentNFe.Load(caminhoXml);
				}
				else
				{
					documentNFe.LoadXml(caminhoXml);
				}
				
                // GetElementsByTagName compares the qualified name, so prod elements in the
                // default NFe namespace match without a namespace manager, but a prefixed prod
                // element would not.
                XmlNodeList nodeProdutos = documentNFe.GetElementsByTagName("prod");

                #region Itens
                // Adicionando colunas
                tableItens.Columns.Add("cProd");
                tableItens.Columns.Add("cEAN");
                tableItens.Columns.Add("xProd");
                tableItens.Columns.Add("NCM");
                tableItens.Columns.Add("CFOP");
                tableItens.Columns.Add("uCom");
                tableItens.Columns.Add("qCom");
                tableItens.Columns.Add("vUnCom");
                tableItens.Columns.Add("vProd");
                tableItens.Columns.Add("cEANTrib");
                tableItens.Columns.Add("vUnTrib");
                tableItens.Columns.Add("xPed");
                tableItens.Columns.Add("nItemPed");
                tableItens.Columns.Add("orig");
                tableItens.Columns.Add("CST");
                tableItens.Columns.Add("vBC");
                tableItens.Columns.Add("pICMS");
                tableItens.Columns.Add("vICMS");
                tableItens.Columns.Add("vIPI");
                tableItens.Columns.Add("pIPI");
                tableItens.Columns.Add("infAdProd");
                dataSet.Tables.Add(tableItens);


                foreach (XmlNode node in nodeProdutos)
                {
                    DataRow newRowProd = tableItens.NewRow();
                    // The row is attached before its columns are filled; the assignments below
                    // still land in the table, because a DataRow is updated in place.
                    tableItens.Rows.Add(newRowProd);

                    // Only the child names listed in the switch are copied. Other prod children
                    // are ignored, and a listed child that is absent leaves its column DBNull.
                    for (int i = 0; i < node.ChildNodes.Count; i++)
                    {
                        switch (node.ChildNodes.Item(i).Name)
                        {
                            case "cProd":
                                newRowProd["cProd"] = node.ChildNodes.Item(i).InnerXml;
                                break;
                            case "cEAN":
                                newRowProd["cEAN"] = node.ChildNodes.Item(i).InnerXml;
                                break;
                            case "xProd":
                                newRowProd["xProd"] = node.ChildNodes.Item(i).InnerXml;
                                break;
                            case "NCM":
                                newRowProd["NCM"] = node.ChildNodes.Item(i).InnerXml;
                                break;
                            case "CFOP":
                                newRowProd["CFOP"] = node.ChildNodes.Item(i).InnerXml;
                                break;
                            case "uCom":
                                newRowProd["uCom"] = node.ChildNodes.Item(i).InnerXml;
                                break;
                            case "qCom":
                                newRowProd["qCom"] = String.Format("{0:d}", node.ChildNodes.Item(i).InnerXml);
                                break;
                            case "vUnCom":
                                newRowProd["vUnCom"] = String.Format("{0:d}", node.ChildNodes.Item(i).InnerXml);
                                break;
                            case "vProd":
                                newRowProd["vProd"] = String.Format("{0:d}", node.ChildNodes.Item(i).InnerXml);
                                break;
                            case "cEANTrib":
                                newRowProd["cEANTrib"] = node.ChildNodes.Item(i).InnerXml;
                                break;
                            case "vUnTrib":
                                newRowProd["vUnTrib"] = String.Format("{0:d}", node.ChildNodes.Item(i).InnerXml);
                                break;
                            case "xPed":
                                newRowProd["xPed"] = node.ChildNodes.Item(i).InnerXml;
                                break;
                            case "nItemPed":
                                newRowProd["nItemPed"] = node.ChildNodes.Item(i).InnerXml;
                                break;
                        }

                    }

                    // The tax columns default to 0.00, so an item without ICMS or IPI still has
                    // text in them. The loops below replace a default only with a non-empty value.
                    newRowProd["vBC"] = "0.00";
                    newRowProd["pICMS"] = "0.00";
                    newRowProd["vICMS"] = "0.00";
                    newRowProd["vIPI"] = "0.00";
                    newRowProd["pIPI"] = "0.00";

                    // The imposto element is looked for only as prod's next sibling. When prod has
                    // no following sibling, NextSibling is null, reading Name throws, and the
                    // catch below rethrows it.
                    if (node.NextSibling.Name == "imposto")  //ICMS
                    {
                        for (int z = 0; z < node.NextSibling.ChildNodes.Count; z++)
                        {
                            switch (node.NextSibling.ChildNodes.Item(z).Name)
                            {
                                case "ICMS":
                                    // ICMS holds a group element whose children carry the values,
                                    // so the loop walks ICMS, then the group, then the fields. The
                                    // group's name is not checked, and a later group overwrites
                                    // values from an earlier one.
                                    for (int k = 0; k < node.NextSibling.ChildNodes.Item(z).ChildNodes.Count; k++)
                                    {
                                        for (int j = 0; j < node.NextSibling.ChildNodes.Item(z).ChildNodes.Item(k).ChildNodes.Count; j++)
                                        {
                                            switch (node.NextSibling.ChildNodes.Item(z).ChildNodes.Item(k).ChildNodes.Item(j).Name)
                                            {
                                                case "orig":
                                                    // orig is parsed as an integer and written without
                                                    // padding, so "0" gives "0". Non-numeric text throws
                                                    // FormatException.
                                                    newRowProd["orig"] = String.Format("{0:0}", Convert.ToInt32(node.NextSibling.ChildNodes.Item(z).ChildNodes.Item(k).ChildNodes.Item(j).InnerXml));
                                                    break;
                                                case "CSOSN":
                                                    // CSOSN and CST share the CST column. CSOSN is
                                                    // padded to three digits and CST to two, so CST "0"
                                                    // gives "00" and CSOSN "102" gives "102".
                                                    newRowProd["CST"] = String.Format("{0:000}", Convert.ToInt32(node.NextSibling.ChildNodes.Item(z).ChildNodes.Item(k).ChildNodes.Item(j).InnerXml));
                                                    break;
                                                case "CST":
                                                    newRowProd["CST"] = String.Format("{0:00}", Convert.ToInt32(node.NextSibling.ChildNodes.Item(z).ChildNodes.Item(k).ChildNodes.Item(j).InnerXml));
                                                    break;
                                                case "vBC":
                                                    if (node.NextSibling.ChildNodes.Item(z).ChildNodes.Item(k).ChildNodes.Item(j).InnerXml != String.Empty)
                                                        newRowProd["vBC"] = node.NextSibling.ChildNodes.Item(z).ChildNodes.Item(k).ChildNodes.Item(j).InnerXml;
                                                    break;
                                                case "pICMS":
                                                    if (node.NextSibling.ChildNodes.Item(z).ChildNodes.Item(k).ChildNodes.Item(j).InnerXml != String.Empty)
                                                        newRowProd["pICMS"] = node.NextSibling.ChildNodes.Item(z).ChildNodes.Item(k).ChildNodes.Item(j).InnerXml;
                                                    break;
                                                case "vICMS":
                                                    if (node.NextSibling.ChildNodes.Item(z).ChildNodes.Item(k).ChildNodes.Item(j).InnerXml != String.Empty)
                                                        newRowProd["vICMS"] = node.NextSibling.ChildNodes.Item(z).ChildNodes.Item(k).ChildNodes.Item(j).InnerXml;
                                                    break;
                                            }
                                        }
                                    }
                                    break;

                                case "IPI":
                                    // IPI's children are walked the same way, reading only vIPI
                                    // and pIPI from whichever child group holds them.
                                    for (int k = 0; k < node.NextSibling.ChildNodes.Item(z).ChildNodes.Count; k++)
                                    {
                                        for (int j = 0; j < node.NextSibling.ChildNodes.Item(z).ChildNodes.Item(k).ChildNodes.Count; j++)
                                        {
                                            switch (node.NextSibling.ChildNodes.Item(z).ChildNodes.Item(k).ChildNodes.Item(j).Name)
                                            {
                                                case "vIPI":
                                                    if (node.NextSibling.ChildNodes.Item(z).ChildNodes.Item(k).ChildNodes.Item(j).InnerXml != String.Empty)
                                                        newRowProd["vIPI"] = node.NextSibling.ChildNodes.Item(z).ChildNodes.Item(k).ChildNodes.Item(j).InnerXml;
                                                    break;
                                                case "pIPI":
                                                    if (node.NextSibling.ChildNodes.Item(z).ChildNodes.Item(k).ChildNodes.Item(j).InnerXml != String.Empty)
                                                        newRowProd["pIPI"] = node.NextSibling.ChildNodes.Item(z).ChildNodes.Item(k).ChildNodes.Item(j).InnerXml;
                                                    break;
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }

                    // infAdProd is read only when it is the second sibling after prod. The null
                    // check keeps a prod followed only by imposto from throwing, and empty text
                    // leaves the column DBNull.
                    if (node.NextSibling.NextSibling != null && node.NextSibling.NextSibling.Name == "infAdProd" && !String.IsNullOrEmpty(node.NextSibling.NextSibling.InnerXml))
                        newRowProd["infAdProd"] = node.NextSibling.NextSibling.InnerXml;
                }
                #endregion
            }

            catch (Exception ex)
            {
                // Rethrown as a plain Exception carrying only the message; DetalhesNFe then wraps
                // it again the same way.
                throw new Exception(ex.Message);
            }

            return dataSet;
        }

        
        #endregion

        #endregion

        #region Arquivo Cobrança
        [Description("Retorna uma string XML com as duplicatas da NFe a partir de um arquivo ou string XML de uma NFe válida")]
        public string Duplicatas(string XML, int TipoXML)
        {
			
			XmlDocument xmlDocument = new XmlDocument();

			if (TipoXML == 1)
			{
				xmlDocument.Load(XML);
			}
			else
			{
				xmlDocument.LoadXml(XML);
			}
						
			bool bRetorno = false;
						
			// Namespaces are removed so that GetElementsByTagName below finds dup by its bare
			// name, whatever default namespace or prefix the input used. The cleaned text is
			// parsed back into the same document.
			String _xml = RemoveAllNamespaces(xmlDocument.InnerXml);

			xmlDocument.LoadXml(_xml);
			
			XmlNodeList nodeList = xmlDocument.GetElementsByTagName("dup");

			string strRetorno = "<Duplicatas>";

            foreach (XmlNode oXmlNode in nodeList)
            {
                // The inner XML is copied verbatim, so each dup's child elements appear unchanged
                // inside the new wrapper; a dup holding nDup 001 gives
                // <dup><nDup>001</nDup>...</dup>.
                strRetorno = strRetorno + "<dup>" + oXmlNode.InnerXml + "</dup>";
                bRetorno = true;
            }
			strRetorno = strRetorno + "</Duplicatas>";

			// An NFe without dup elements gives an empty string, not an empty Duplicatas wrapper.
			if (bRetorno == false)
			{
				strRetorno = "";
			}

			return strRetorno;
        }

        [Description("Retorna uma string XML com as faturas da NFe a partir de um arquivo ou string XML de uma NFe válida")]
        public string Faturas(string XML, int TipoXML)
        {
            XmlDocument xmlDocument = new XmlDocument();

			if (TipoXML == 1)
			{
				xmlDocument.Load(XML);
			}
			else
			{
				xmlDocument.LoadXml(XML);
			}
			

			bool bRetorno = false;
            
			String _xml = RemoveAllNamespaces(xmlDocument.InnerXml);

			xmlDocument.LoadXml(_xml);
			
			// Same steps as Duplicatas, applied to fat elements: namespaces are stripped first,
			// then each fat's inner XML is wrapped, and an empty string is returned when there is
			// none.
			XmlNodeList nodeList = xmlDocument.GetElementsByTagName("fat");

			string strRetorno = "<Faturas>";

            foreach (XmlNode oXmlNode in nodeList)
            {
                strRetorno = strRetorno + "<fat>" + oXmlNode.InnerXml + "</fat>";
                bRetorno = true;
            }

			strRetorno = strRetorno + "</Faturas>";

			if (bRetorno == false)
			{
				strRetorno = "";
			}
			
			return strRetorno;
        }
        #endregion

		#region Funções
		/// <summary>
		/// Parses the text with XElement.Parse, which needs a single root element, rebuilds it
		/// without namespaces, and serializes it with XElement.ToString, which indents the output.
		/// </summary>
		public static string RemoveAllNamespaces(string xmlDocument)
        {
			return RemoveAllNamespaces(XElement.Parse(xmlDocument)).ToString();
        }

        private static XElement RemoveAllNamespaces(XElement xmlDocument)
        {
            // A leaf element keeps its local name, its text value and its attributes.
            if (!xmlDocument.HasElements)
            {
                XElement xElement = new XElement(xmlDocument.Name.LocalName);
                xElement.Value = xmlDocument.Value;

                foreach (XAttribute attribute in xmlDocument.Attributes())
                    xElement.Add(attribute);

                return xElement;
            }
            // An element with children is rebuilt from its child elements only, by recursion. Its
            // attributes, such as infNFe's Id, and any text mixed between its children are
            // dropped.
            return new XElement(xmlDocument.Name.LocalName, xmlDocument.Elements().Select(el => RemoveAllNamespaces(el)));
        }
		#endregion
	}
}
