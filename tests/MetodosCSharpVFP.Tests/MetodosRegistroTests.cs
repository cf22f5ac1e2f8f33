/*
 * Checks that GetFabricante(1) returns the library name and that GetVersao(1) ends with ": "
 * followed by the assembly version.
 */
using MetodosCSharpVFP;
using Xunit;

namespace MetodosCSharpVFP.Tests
{
	public class MetodosRegistroTests
	{
		[Fact]
		public void Fabricante_e_versao_da_biblioteca()
		{
			MetodosRegistro registro = new MetodosRegistro();
			Assert.Equal("MetodosCSharpVFP", registro.GetFabricante(1));
			Assert.EndsWith(": " + typeof(MetodosRegistro).Assembly.GetName().Version, registro.GetVersao(1));
		}
	}
}
