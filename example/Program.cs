/*
 * Runs one session against the application server through KRlMotso, as a COM host would. The
 * server and service come from the first two arguments, defaulting to localhost:8090 and
 * KRlMotsoWCF, and the third argument is the user. It logs in first and stops after Dispose if
 * login fails. Otherwise it prints the server date, creates table ejemplo, inserts each remaining
 * argument and prints every row.
 */
using System;
using KRlMotsoBD;

namespace Ejemplo
{
    /// <summary>
    /// Hace la parte del host COM: crea KRlMotso, se conecta, inicia sesión y lo usa.
    /// Argumentos: servidor (host:puerto), servicio, usuario y los valores a insertar.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            KRlMotso motso = new KRlMotso();
            motso.Set_Appserver(args.Length > 0 ? args[0] : "localhost:8090", args.Length > 1 ? args[1] : "KRlMotsoWCF");
            object dataOut;
            string error;
            int resultado = motso.ProgramLogin(new object[] { args.Length > 2 ? args[2] : "" }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + resultado + " " + error);
            if (resultado != 0)
            {
                motso.Dispose();
                return;
            }
            Console.WriteLine("BuscarFechaServidor: " + motso.BuscarFechaServidor());

            motso.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS ejemplo (valor TEXT)" }, out dataOut, out error);
            // Each argument from the fourth on becomes its own row, with its value bound to @p1.
            for (int i = 3; i < args.Length; i++)
            {
                motso.EjecutarSQL(new object[] { "INSERT INTO ejemplo VALUES (@p1)", args[i] }, out dataOut, out error);
            }
            int recsOut;
            object param = DBNull.Value;
            object ownerData = null;
            // Count -1 asks for every row, and a null command with DBNull Params reads the whole
            // table, as the tests expect.
            foreach (object[] fila in (object[])motso.AS_GetRecords("ejemplo", -1, out recsOut, 0, null, ref param, ref ownerData))
            {
                Console.WriteLine(string.Join(" | ", fila));
            }
            motso.Dispose();
        }
    }
}
