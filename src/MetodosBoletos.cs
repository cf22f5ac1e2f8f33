/*
 * Holds Conta, Banco and Cedente strings and a list of Boleto records for a COM client. The client
 * takes an empty Boleto from AdicionaBoleto, sets Vencimento and Valor, passes it to GravaBoleto
 * to append it, and reads the list back as an array from RetornaBoletos.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace MetodosCSharpVFP
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("MetodosCSharpVFP.MetodosBoletos")]
    [ComVisible(true)]
    public class MetodosBoletos
    {
        private string _conta;
        private string _banco;
        private string _cedente;
        List<Boleto> _boletos = new List<Boleto>();
        public string Conta { [Description("Dados Conta")] get { return _conta; } set { _conta = value; } }
        public string Banco { [Description("Dados Banco")] get { return _banco; } set { _banco = value; } }
        public string Cedente { [Description("Dados Cedente")] get { return _cedente; } set { _cedente = value; } }
        public List<Boleto> Boletos { [Description("Boletos")] get { return _boletos; } set { _boletos = value; } }

        public Boleto AdicionaBoleto()
        {
			// The new Boleto is not stored; only GravaBoleto adds it to the list.
			return new Boleto();
        }

		/// <summary>
		/// Takes Object so COM clients can pass any instance, and stores the Boleto received.
		/// </summary>
		public void GravaBoleto(Object boleto)
        {
            // A non-Boleto argument makes the cast throw InvalidCastException; null passes the
            // cast and is stored as a null entry.
            _boletos.Add((Boleto)boleto);
        }

		public Boleto[] RetornaBoletos()
        {
			// ToArray copies into a new array, so boletos recorded later do not show in an array
			// already returned.
			return _boletos.ToArray();
        }

        #region Boleto
        public class Boleto
        {
            private string _vencimento;
            private decimal _valor;
            

            public string Vencimento { [Description("Dados Vencimento")] get { return _vencimento; } set { _vencimento = value; } }
            public decimal Valor { [Description("Dados valor")] get { return _valor; } set { _valor = value; } }
        }
        #endregion
    }
}
