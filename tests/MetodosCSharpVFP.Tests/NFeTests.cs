using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml.Linq;
using MetodosCSharpVFP;
using Xunit;

namespace MetodosCSharpVFP.Tests
{
	/// <summary>
	/// Uma loja de certificados própria dos testes, com o certificado de stubs/certificado-teste.sh,
	/// e o stand-in da SEFAZ-SP (stubs/Sefaz) na porta do App.config.
	/// </summary>
	public class AmbienteNFe : IDisposable
	{
		readonly string pasta = Path.Combine(Path.GetTempPath(), "MetodosCSharpVFP-" + Guid.NewGuid().ToString("N"));

		public AmbienteNFe()
		{
			// Antes de qualquer loja ser aberta: nunca a loja do próprio usuário.
			Directory.CreateDirectory(pasta);
			// The tests read the My store under XDG_CONFIG_HOME/.mono/certs, so this must be set
			// before any store is opened; the child script inherits the variable.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", pasta);
			ProcessStartInfo script = new ProcessStartInfo("bash", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "certificado-teste.sh") + "\"");
			script.UseShellExecute = false;
			script.RedirectStandardOutput = true;
			using (Process processo = Process.Start(script))
			{
				// Reading standard output to the end before WaitForExit keeps the script from
				// blocking on a full pipe. A nonzero exit code fails the fixture, and with it
				// every test in the class.
				processo.StandardOutput.ReadToEnd();
				processo.WaitForExit();
				Assert.Equal(0, processo.ExitCode);
			}

			Uri url = new Uri(ConfigurationManager.AppSettings["UrlStatusServico"]);
			MethodInfo sefaz = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sefaz.exe")).EntryPoint;
			new Thread(() => sefaz.Invoke(null, new object[] { new[] { url.GetLeftPart(UriPartial.Authority) + "/" } })) { IsBackground = true }.Start();
			// Polls up to 100 times, 100 ms apart (about 10 seconds), until a TCP connect
			// succeeds. If none does, the constructor returns anyway.
			for (int i = 0; i < 100 && !Escutando(url); i++)
				Thread.Sleep(100);
		}

		static bool Escutando(Uri url)
		{
			try
			{
				new TcpClient(url.Host, url.Port).Close();
				return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		public void Dispose()
		{
			Directory.Delete(pasta, true);
		}
	}

	public class NFeTests : IClassFixture<AmbienteNFe>
	{
		static readonly XNamespace nfe = "http://www.portalfiscal.inf.br/nfe";
		const string Serial = "5CBC46DAEE1A46D3";

		static XElement Certificado()
		{
			return XElement.Parse(new NFe().Certificados()).Element("Certificados");
		}

		[Fact]
		public void Certificados_lista_o_certificado_de_teste()
		{
			X509Store loja = new X509Store(StoreName.My, StoreLocation.CurrentUser);
			loja.Open(OpenFlags.ReadOnly);
			X509Certificate2 instalado = loja.Certificates.Find(X509FindType.FindBySerialNumber, Serial, false)[0];

			XElement certificado = Certificado();
			Assert.Equal("EMPRESA TESTE LTDA:11222333000181", (string)certificado.Element("Certificado"));
			Assert.Equal(Serial, (string)certificado.Element("SerialNumber"));
			Assert.Equal(instalado.Thumbprint, (string)certificado.Element("ThumbPrint"));
			Assert.Equal("01", (string)certificado.Element("ProviderType"));
		}

		[Fact]
		public void StatusServico_em_operacao()
		{
			XElement retorno = XElement.Parse(new NFe().StatusServico());
			Assert.Equal("107", (string)retorno.Element(nfe + "cStat"));
			Assert.Equal("35", (string)retorno.Element(nfe + "cUF"));
		}

		[Fact]
		public void Sem_certificado_escolhido_a_consulta_segue()
		{
			// Com os certificados fora da loja, nenhum é escolhido, nem por uma chamada anterior.
			string[] arquivos = Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), ".mono", "certs", "My"), "*.cer");
			foreach (string arquivo in arquivos)
				File.Move(arquivo, arquivo + ".fora");
			try
			{
				Assert.Equal("107", (string)XElement.Parse(new NFe().StatusServico()).Element(nfe + "cStat"));
				// Both calls still get answers: status 107, and a registry query under a name that
				// matches no certificate still finds the taxpayer (111).
				Assert.Equal("111", (string)XElement.Parse(new NFe().ConsultaCadastro("11222333000181", "OUTRO")).Element(nfe + "infCons").Element(nfe + "cStat"));
			}
			finally
			{
				foreach (string arquivo in arquivos)
					File.Move(arquivo + ".fora", arquivo);
			}
		}

		[Fact]
		public void ConsultaCadastro_com_o_nome_listado()
		{
			string nome = (string)Certificado().Element("Certificado");
			NFe oNFe = new NFe();

			XElement encontrado = XElement.Parse(oNFe.ConsultaCadastro("11222333000181", nome)).Element(nfe + "infCons");
			Assert.Equal("111", (string)encontrado.Element(nfe + "cStat"));
			Assert.Equal("EMPRESA TESTE LTDA", (string)encontrado.Element(nfe + "infCad").Element(nfe + "xNome"));

			XElement ausente = XElement.Parse(oNFe.ConsultaCadastro("99999999000191", nome)).Element(nfe + "infCons");
			Assert.Equal("259", (string)ausente.Element(nfe + "cStat"));
			Assert.Null(ausente.Element(nfe + "infCad"));
		}
	}
}
