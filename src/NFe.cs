/*
 * Wraps certificate lookup and two web-service queries for a COM client. Certificados returns an
 * XML list of the current user's personal-store certificates that have a private key and pass
 * Verify. ConsultaCadastro and StatusServico each pick a certificate, attach it to a generated
 * proxy, send a fixed XML request and return the response XML. The selected certificate lives in
 * the shared oX509Cert field, so the last call that found a match decides which certificate a
 * later call uses when its own search finds none.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using HtmlAgilityPack;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using MetodosCSharpVFP.WrMetodosNFeConsultaCadastro;
using MetodosCSharpVFP.WrStatusServicoNFe;
using Security.Cryptography.X509Certificates;


namespace MetodosCSharpVFP
{
    /// <summary>
    /// AutoDual generates a dual class interface, so COM clients can call the public members both
    /// late-bound and early-bound; the ProgId is the name clients create the object by.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("MetodosCSharpVFP.NFe")]
    [ComVisible(true)]
    public class NFe
    {
		#region Certificado
		/// <summary>
		/// Shared by ConsultaCadastro and StatusServico. It is null until one of them finds a
		/// match, and it is only ever replaced by another certificate, never cleared.
		/// </summary>
		private X509Certificate2 oX509Cert;
		
		[Description("Lista os Certificados Digitais para Assinatura")]
		public string Certificados()
		{
			//load cert store
			try
			{
                // Assigned only inside the loop, so an empty store makes the method return an
                // empty string.
                String strXML = "";

                X509Store oX509Store = new X509Store(
					 StoreName.My,
					 StoreLocation.CurrentUser);
				
                oX509Store.Open(OpenFlags.ReadOnly);
                XmlDocument xmlDoc = new XmlDocument();
                XmlNode rootNode = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
                xmlDoc.AppendChild(rootNode);
                XmlElement _vfpData = xmlDoc.CreateElement("VFPData");

                foreach (X509Certificate2 item in oX509Store.Certificates)
                {
                    // Verify runs chain validation, so expired or untrusted certificates are left
                    // out, as are those without a private key; a skipped certificate adds nothing
                    // to the output.
                    if (item.HasPrivateKey && item.Verify())
                    {
                        XmlElement _Certificados = xmlDoc.CreateElement("Certificados");
                        XmlElement _Certificado = xmlDoc.CreateElement("Certificado");
                        // Uses the same name that ConsultaCadastro compares against, so a value
                        // from this element can be passed back as NomeCertificado.
                        _Certificado.InnerText = NomeListado(item);
                        _Certificados.AppendChild(_Certificado);
                        XmlElement _SubjectName = xmlDoc.CreateElement("SubjectName");
                        if (item.SubjectName.Name != null)
                        {
                            _SubjectName.InnerText = item.SubjectName.Name;
                            _Certificados.AppendChild(_SubjectName);
                        }

                        // Data de Validade : De
                        XmlElement _DataInicial = xmlDoc.CreateElement("DataInicial");
                        // Dates and times use the current culture's short formats, so the text
                        // depends on the host's regional settings.
                        _DataInicial.InnerText = (item.NotBefore.ToShortDateString());
                        _Certificados.AppendChild(_DataInicial);
                        XmlElement _HoraInicial = xmlDoc.CreateElement("HoraInicial");
                        _HoraInicial.InnerText = (item.NotBefore.ToShortTimeString());
                        _Certificados.AppendChild(_HoraInicial);
                        // Data de Validade : Ate
                        XmlElement _DataFinal = xmlDoc.CreateElement("DataFinal");
                        _DataFinal.InnerText = (item.NotAfter.ToShortDateString());
                        _Certificados.AppendChild(_DataFinal);
                        XmlElement _HoraFinal = xmlDoc.CreateElement("HoraFinal");
                        _HoraFinal.InnerText = (item.NotAfter.ToShortTimeString());
                        _Certificados.AppendChild(_HoraFinal);
                        XmlElement _SerialNumber = xmlDoc.CreateElement("SerialNumber");
                        if (item.SerialNumber != null)
                        {
                            _SerialNumber.InnerText = item.SerialNumber;
                             _Certificados.AppendChild(_SerialNumber);
                        }
                        XmlElement _Thumbprint = xmlDoc.CreateElement("ThumbPrint");
                        if (item.Thumbprint != null)
                        {
                            _Thumbprint.InnerText = item.Thumbprint;
                            _Certificados.AppendChild(_Thumbprint);
                        }

                        // Provedor
                        XmlElement _ProviderName = xmlDoc.CreateElement("ProviderName");
                        _ProviderName.InnerText = "SEM PROVIDER";
                        XmlElement _ProviderType = xmlDoc.CreateElement("ProviderType");
                        // These defaults remain when the key is a CNG key or is not an RSA CSP
                        // key.
                        _ProviderType.InnerText = "00";

                        if ((item.HasPrivateKey) && (!(item.HasCngKey())))
                        {
                            using (var rsaCsp = item.PrivateKey as RSACryptoServiceProvider)
                            {
                                if (rsaCsp != null)
                                {
                                    if (rsaCsp.CspKeyContainerInfo.ProviderName != null) _ProviderName.InnerText = (rsaCsp.CspKeyContainerInfo.ProviderName);
                                    // The provider type is written with a leading 0: type 1 gives
                                    // "01" and type 24 gives "024".
                                    _ProviderType.InnerText = "0" + rsaCsp.CspKeyContainerInfo.ProviderType;
                                }
                            }
                        }

                        _Certificados.AppendChild(_ProviderName);
                        _Certificados.AppendChild(_ProviderType);

                        _vfpData.AppendChild(_Certificados);
                    }

                    xmlDoc.AppendChild(_vfpData);
                    strXML = xmlDoc.OuterXml;
                }

				return strXML;
			}
			catch (CryptographicException ex)
			{
				// A CryptographicException, such as one raised while reading PrivateKey, is
				// rethrown as a plain Exception with a prefix; any other exception keeps only its
				// message.
				throw new Exception("Certificado Inválido ou não encontrado : " + ex.Message);
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message);
			}
		}

		/// <summary>
		/// The name under which Certificados lists a certificate and ConsultaCadastro selects it:
		/// the friendly name, or the subject's simple name when no friendly name is set.
		/// </summary>
		private static string NomeListado(X509Certificate2 item)
		{
			return (string.IsNullOrEmpty(item.FriendlyName) ? item.GetNameInfo(X509NameType.SimpleName, false) : item.FriendlyName);
		}
		#endregion
		/// <summary>
		/// Kept across calls: each ConsultaCadastro overwrites the header fields and attaches the
		/// header to the same proxy instance.
		/// </summary>
		private WrMetodosNFeConsultaCadastro.nfeCabecMsg cabeca = new WrMetodosNFeConsultaCadastro.nfeCabecMsg();
        private CadConsultaCadastro2 consulta = new CadConsultaCadastro2();

        public string ConsultaCadastro(string documento, string NomeCertificado)
		{
			string strDados;
            // documento is inserted as raw text. A value containing XML markup characters makes
            // LoadXml below throw, and the catch turns that into an empty result.
            string strXML = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><ConsCad xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\"><infCons><xServ>CONS-CAD</xServ><UF>SP</UF><CNPJ>" + documento + "</CNPJ></infCons></ConsCad>";
			// Dados do cabeçalho
            cabeca.cUF = "35";
            cabeca.versaoDados = "2.00";

            consulta.nfeCabecMsgValue = cabeca;
            // Requests go to the homologation (test) endpoint unless the host's .config names another.
            consulta.Url = System.Configuration.ConfigurationManager.AppSettings["UrlConsultaCadastro"] ?? "https://homologacao.nfe.fazenda.sp.gov.br/ws/cadconsultacadastro2.asmx";

            X509Store oX509Store = new X509Store(
                 StoreName.My,
                 StoreLocation.CurrentUser);

            oX509Store.Open(OpenFlags.ReadOnly);

            // Every certificate in the store is compared, with no private-key or validity filter,
            // unlike Certificados.
            X509Certificate2Enumerator en = oX509Store.Certificates.GetEnumerator();
            while (en.MoveNext())
            {
                X509Certificate2 cert = en.Current;

                // Matches by the name that Certificados lists. If several certificates match, the
                // last one wins, and with none a previously selected certificate is reused.
                if (NomeListado(cert) == NomeCertificado)
                {
                    oX509Cert = cert;
                }
            }
            try
            {
                // The certificate list is cleared first so certificates from earlier calls do not
                // accumulate; with none selected the query goes without one.
                consulta.ClientCertificates.Clear();
                // Without the Clear, certificates attached by earlier calls to the shared proxy
                // would still be sent.
                if (oX509Cert != null) consulta.ClientCertificates.Add(oX509Cert);

                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(strXML);
                XmlNode node = xDoc.DocumentElement;
                // The return value is the OuterXml of the response node. Any failure in this
                // block, including network or service errors, gives an empty string instead of an
                // exception.
                strDados = consulta.consultaCadastro2(node).OuterXml;
            }
            catch (Exception)
            {
                strDados = "";
            }

            return strDados;

		}


		#region Status Serviço
		/// <summary>
		/// Unlike ConsultaCadastro, this method catches nothing, so errors from the store, the
		/// request or the web call reach the COM caller.
		/// </summary>
		public string StatusServico()
		{
            String SERIAL_SELECIONADO = "5CBC46DAEE1A46D3";

            // get the X509Certificate II from My Store
            X509Store oX509Store = new X509Store(@"MY", StoreLocation.CurrentUser);
            // OpenExistingOnly makes Open throw when the store does not exist, instead of creating
            // it.
            oX509Store.Open(OpenFlags.OpenExistingOnly);

            // With validOnly set to true, only certificates that pass validation are returned, so
            // an expired or untrusted certificate with this serial counts as no match.
            X509Certificate2Collection _collect = oX509Store.Certificates.Find(X509FindType.FindBySerialNumber, SERIAL_SELECIONADO, true);

            // The field is updated only on exactly one match. Otherwise the earlier value, if any,
            // is used.
            if (_collect.Count == 1)
            {
                X509Certificate2Enumerator en = _collect.GetEnumerator();

                while (en.MoveNext())
                {
                    oX509Cert = en.Current;
                    break;
                }
            }
            // The request is a fixed document; nothing from the caller goes into it.
            string strXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><consStatServ xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"3.10\"><tpAmb>2</tpAmb><cUF>35</cUF><xServ>STATUS</xServ></consStatServ>";

            // create an xmldocument
            XmlDocument xmlDoc = new XmlDocument();

            // load the input xml into the document
            xmlDoc.LoadXml(strXML);

            WrStatusServicoNFe.nfeCabecMsg nfeCabec = new WrStatusServicoNFe.nfeCabecMsg();
            nfeCabec.cUF = "35";
            nfeCabec.versaoDados = "3.10";

            NfeStatusServico2 nfeStatusServico = new NfeStatusServico2();
            nfeStatusServico.nfeCabecMsgValue = nfeCabec;
            nfeStatusServico.Url = System.Configuration.ConfigurationManager.AppSettings["UrlStatusServico"] ?? "https://homologacao.nfe.fazenda.sp.gov.br/ws/nfestatusservico2.asmx";
            // The certificate is added without clearing first, because each call creates a new
            // proxy; with none selected the query goes without one.
            if (oX509Cert != null) nfeStatusServico.ClientCertificates.Add(oX509Cert);
            // The whole XmlDocument is sent, and the returned node's OuterXml becomes the method's
            // result.
            var xmlRetorno = nfeStatusServico.nfeStatusServicoNF2(xmlDoc);

            oX509Store.Close();

            return xmlRetorno.OuterXml;
        }
		#endregion
	}
}
