using System;
using MetodosCSharpVFP;
using Xunit;

namespace MetodosCSharpVFP.Tests
{
	public class MetodosMOD11Tests
	{
		[Theory]
		[InlineData("123", "6")]        // exemplo do comentário: 16 % 11 = 5, 11 - 5 = 6
		[InlineData("100000000", "9")]  // o nono dígito volta ao peso 2
		[InlineData("6", "0")]          // resto 1: 10 vira 0
		[InlineData("0", "0")]          // resto 0: 11 vira 0
		public void Modulo11(string codigo, string digito)
		{
			Assert.Equal(digito, new MetodosMOD11().CalculaVerificador(codigo));
		}

		[Fact]
		public void Modulo11_recusa_codigo_com_letra()
		{
			Assert.Throws<FormatException>(() => new MetodosMOD11().CalculaVerificador("12A"));
		}

		[Theory]
		[InlineData("123", "0")]     // exemplo do comentário: soma 10
		[InlineData("49", "7")]      // 9 * 2 = 18 perde 9, soma 13
		[InlineData("261533", "4")]
		public void Modulo10(string codigo, string digito)
		{
			Assert.Equal(digito, new MetodosMOD11().CalculaVerificadorM10(codigo));
		}
	}
}
