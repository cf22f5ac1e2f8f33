/*
 * Drives the library from the command line. The first argument picks one call, the remaining
 * arguments feed it, and the result is printed to standard output. Any exception is caught and its
 * message printed. The exit code is 0 on success and 1 for an unknown command or an error.
 */
using System;
using System.Globalization;
using MetodosCSharpVFP;

namespace Exemplo
{
	/// <summary>
	/// Faz com a biblioteca o que um programa Visual FoxPro faz por COM: cria as classes e chama
	/// os métodos públicos, um comando cada, e imprime o que volta.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			try
			{
				// With no arguments the empty string falls to the default branch, which prints
				// usage and returns 1. A known command with a missing operand throws
				// IndexOutOfRangeException, which the catch below reports as "Erro: " plus its
				// message.
				switch (args.Length > 0 ? args[0] : "")
				{
					case "mod11":
						Console.WriteLine(new MetodosMOD11().CalculaVerificador(args[1]));
						break;
					case "mod10":
						Console.WriteLine(new MetodosMOD11().CalculaVerificadorM10(args[1]));
						break;
					case "registro":
						MetodosRegistro registro = new MetodosRegistro();
						Console.WriteLine(registro.GetFabricante(0));
						Console.WriteLine(registro.GetVersao(0));
						break;
					case "atributos":
						// The 1 tells the reader that the operand is a file path; the tests also
						// pass 2 with the XML text itself.
						Console.WriteLine(new NFeDanfe().AtributosNFe(args[1], 1));
						break;
					case "detalhes":
						Console.WriteLine(new NFeDanfe().DetalhesNFe(args[1], 1));
						break;
					case "duplicatas":
						Console.WriteLine(new NFeDanfe().Duplicatas(args[1], 1));
						break;
					case "faturas":
						Console.WriteLine(new NFeDanfe().Faturas(args[1], 1));
						break;
					case "certificados":
						Console.WriteLine(new NFe().Certificados());
						break;
					case "status":
						Console.WriteLine(new NFe().StatusServico());
						break;
					case "cadastro":
						Console.WriteLine(new NFe().ConsultaCadastro(args[1], args[2]));
						break;
					case "boletos":
						MetodosBoletos boletos = new MetodosBoletos();
						for (int i = 1; i < args.Length; i++)
						{
							// Each operand is VENCIMENTO=VALOR, so 10/01/2027=150.25 gives due
							// date "10/01/2027" and value 150.25. The value is parsed with the
							// invariant culture, so the decimal separator is a dot. An operand
							// without '=' makes par[1] throw.
							string[] par = args[i].Split('=');
							// Each boleto is taken from AdicionaBoleto, filled and then stored
							// with GravaBoleto; RetornaBoletos gives them back in that order, as
							// the boleto test checks.
							MetodosBoletos.Boleto boleto = boletos.AdicionaBoleto();
							boleto.Vencimento = par[0];
							boleto.Valor = decimal.Parse(par[1], CultureInfo.InvariantCulture);
							boletos.GravaBoleto(boleto);
						}
						foreach (MetodosBoletos.Boleto boleto in boletos.RetornaBoletos())
							Console.WriteLine(boleto.Vencimento + " " + boleto.Valor.ToString(CultureInfo.InvariantCulture));
						break;
					default:
						Console.WriteLine("uso: Exemplo mod11 CODIGO | mod10 CODIGO | registro | atributos ARQUIVO | detalhes ARQUIVO"
							+ " | duplicatas ARQUIVO | faturas ARQUIVO | certificados | status | cadastro CNPJ NOME_CERTIFICADO"
							+ " | boletos VENCIMENTO=VALOR ...");
						return 1;
				}
				return 0;
			}
			catch (Exception ex)
			{
				Console.WriteLine("Erro: " + ex.Message);
				return 1;
			}
		}
	}
}
