/*
 * Checks that a fresh MetodosBoletos returns an empty array. It also checks that two boletos, each
 * taken from AdicionaBoleto, filled and passed to GravaBoleto, come back from RetornaBoletos with
 * their due dates and values, in the order they were recorded.
 */
using MetodosCSharpVFP;
using Xunit;

namespace MetodosCSharpVFP.Tests
{
	public class MetodosBoletosTests
	{
		[Fact]
		public void Boletos_gravados_voltam_na_ordem()
		{
			Assert.Empty(new MetodosBoletos().RetornaBoletos());

			MetodosBoletos boletos = new MetodosBoletos();
			MetodosBoletos.Boleto primeiro = boletos.AdicionaBoleto();
			primeiro.Vencimento = "10/01/2027";
			primeiro.Valor = 150.25m;
			boletos.GravaBoleto(primeiro);
			MetodosBoletos.Boleto segundo = boletos.AdicionaBoleto();
			segundo.Vencimento = "10/02/2027";
			segundo.Valor = 99.90m;
			boletos.GravaBoleto(segundo);

			MetodosBoletos.Boleto[] gravados = boletos.RetornaBoletos();
			Assert.Equal(2, gravados.Length);
			Assert.Equal("10/01/2027", gravados[0].Vencimento);
			Assert.Equal(150.25m, gravados[0].Valor);
			Assert.Equal("10/02/2027", gravados[1].Vencimento);
			Assert.Equal(99.90m, gravados[1].Valor);
		}
	}
}
