using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace MetodosCSharpVFP
{
    /// <summary>
    /// COM-visible class exposed through an AutoDual interface, so the method order and signatures
    /// form the binary contract seen by COM clients.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("MetodosCSharpVFP.MetodosMOD11")]
    [ComVisible(true)]
    public class MetodosMOD11
    {
        //Código que verifica os módulos usados em Boletos Bancários

        /// <summary>
        /// Método que calcula com base no módulo 11 o módulo obrigatório em boletos bancários de cobrança de acordo com a FEBRABAN
        /// </summary>
        /// <param name="codigo">código para calcular</param>
        /// <returns>retorna o número do módulo calculado</returns>
        [Description("Método que calcula com base no módulo 11 o módulo obrigatório em boletos bancários de cobrança de acordo com a FEBRABAN")]
        public string CalculaVerificador(string codigo)
        {
            int Number;
            int pos;
            int k = codigo.Length;
            int Resultado = 0;
            for (int i = 0; i < k; i++)
            {
                // Weights cycle 2..9 starting from the rightmost digit. For "123" the weights are
                // 3→2, 2→3, 1→4, giving 6+6+4=16.
                pos = 2 + (i % 8);
                // Only digits are accepted, because a non-digit character makes Convert.ToInt16
                // throw a FormatException.
                Number = Convert.ToInt16(codigo.Substring(k - (i) - 1, 1)) * pos;
                Resultado = Resultado + Number;
            }
            // Continuing the example, 16 % 11 = 5 and 11 - 5 = 6, so "123" yields "6".
            Resultado = Resultado % 11;
            Resultado = 11 - Resultado;

            // A remainder of 0 or 1 would give 11 or 10, and both collapse to digit 0. Resultado
            // can never be 0 here, since 11 - (x % 11) is at least 1.
            if ((Resultado == 0) || (Resultado == 10) || (Resultado == 11))
            { Resultado = 0; }

            return Convert.ToString(Resultado);
        }

        /// <summary>
        /// Metodo que calcula com base no módulo 10 o módulo obrigatório em boletos bancários de cobrança de acordo com a FEBRABAN
        /// </summary>
        /// <param name="codigo">código para calcular</param>
        /// <returns>retorna o número do módulo calculado</returns>
        [Description("Método que calcula com base no módulo 10 o módulo obrigatório em boletos bancários de cobrança de acordo com a FEBRABAN")]
        public string CalculaVerificadorM10(string codigo)
        {
            // An empty codigo leaves the sum at 0 and returns "0".
            int Resultado = 0;

            int k = codigo.Length;

            Byte[] buffer = new Byte[k];

            for (int i = 0; i < k; i++)
            {
                // The cast keeps the raw character code, and each code is later turned into a
                // digit by subtracting 48.
                buffer[i] = (byte)codigo[i];
            }
            for (var i = 1; i <= buffer.Length; i++)
            {
                var c = buffer[buffer.Length - i];

                int s;
                // Counting from the right (i=1), odd positions are doubled and even positions
                // taken as-is. For "123", 3*2=6, 2, and 1*2=2, summing to 10.
                if (i % 2 == 0)
                {
                    s = c - 48;
                }
                else
                    s = (c - 48) * 2;
                // Doubled values above 9 lose 9, which equals adding their two digits, e.g. 7*2=14
                // becomes 5.
                if (s > 9)
                {
                    s = s - 9;
                }
                Resultado += s;
            }
            // For the example sum 10, 10 % 10 = 0 and the result is "0". A sum of 13 gives 10 - 3
            // = 7.
            Resultado = Resultado % 10;
            if (Resultado == 0)
            { Resultado = 0; }
            else
                Resultado = 10 - Resultado;

            return Convert.ToString(Resultado);
        }
    }
}
