using System;
using KBpSolprBD;

namespace Example
{
    /// <summary>
    /// Does with the library what the desktop application does: connects, logs in, reads the
    /// server's date and a provider's records, and closes.
    /// Arguments: host port user password provider.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            var kbp = new KBpSolpr();
            kbp.Set_Appserver(args[0], args[1]);
            object datos;
            string texto;
            if (kbp.ProgramLogin(new object[] { args[2], args[3] }, out datos, out texto) != 0)
            {
                Console.WriteLine(texto);
                return;
            }
            Console.WriteLine(kbp.BuscarFechaServidor());
            int filas;
            object parametros = DBNull.Value, propietario = null;
            Console.Write(kbp.AS_GetRecords(args[4], -1, out filas, 0, null, ref parametros, ref propietario));
            kbp.Dispose();
        }
    }
}
