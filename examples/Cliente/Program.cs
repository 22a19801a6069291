// The library's example: does a COM client's part, calling KSlGrsel directly as a client would
// through its interfaces. Run as: mono Cliente.exe host:port service user password sql
namespace Cliente
{
    using System;
    using KSlGrselBD;

    class Program
    {
        static void Main(string[] args)
        {
            KSlGrsel servidor = new KSlGrsel();
            servidor.Set_Appserver(args[0], args[1]);
            object salida;
            string error;
            // Credentials go as an object array of user then password; everything inside the
            // following block runs only when the returned code is 0.
            int login = servidor.ProgramLogin(new object[] { args[2], args[3] }, out salida, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);
            if (login == 0)
            {
                // The login output is read as an object array, and its first element is printed.
                Console.WriteLine("Usuario: " + ((object[])salida)[0]);
                Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
                servidor.EjecutarSQL(new object[] { args[4] }, out salida, out error);
                Console.WriteLine("EjecutarSQL: " + string.Join(", ", (object[])salida));
                int errores;
                object owner = null;
                // The same owner variable passes by reference here and into AS_GetRecords, so
                // whatever this call stores in it reaches the next one.
                servidor.AS_ApplyUpdates("Clientes", "1;Ana", 0, out errores, ref owner);
                object parametros = DBNull.Value;
                int leidos;
                object filas = servidor.AS_GetRecords("Clientes", -1, out leidos, 0, null, ref parametros, ref owner);
                Console.WriteLine("AS_GetRecords: " + leidos + " fila(s)\n" + filas);
            }
            // Dispose runs after a failed login too, but is skipped if any earlier call throws.
            servidor.Dispose();
        }
    }
}
