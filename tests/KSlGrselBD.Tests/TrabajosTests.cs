/*
 * Drives KSlGrsel's calls against Servidor hosted in this process over net.tcp, checking each
 * answer or Servidor's static log. The static constructor adds the login and opens one shared
 * host, and most tests log in through Ingresar before their call. Tests that restart or delay the
 * server open their own host on a fresh address. Servidor's users, rows and log are static and
 * shared by every host and test, so log checks use Contains and each test that writes rows uses
 * its own provider name.
 */
namespace KSlGrselBD.Tests
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.Threading;
    using AppServer;
    using Xunit;

    /// <summary>
    /// Each job through KSlGrsel as a client calls it, against the stand-in server in this process.
    /// </summary>
    public class TrabajosTests
    {
        private const string Servicio = "KSlGrselWCF";
        /// <summary>
        /// Static field initializers run before the static constructor body, so the address exists
        /// when the shared host opens on it.
        /// </summary>
        private static readonly string Direccion = DireccionLibre();

        /// <summary>
        /// Runs once, before the first test uses the class; the shared host it opens is never
        /// closed.
        /// </summary>
        static TrabajosTests()
        {
            Servidor.Usuarios["ana"] = "clave";
            Servidor.Abrir(Direccion, Servicio);
        }

        /// <summary>
        /// Port 0 lets the system choose a free loopback port; stopping the listener frees that
        /// port for a host to bind.
        /// </summary>
        private static string DireccionLibre()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            string direccion = "127.0.0.1:" + ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            return direccion;
        }

        /// <summary>
        /// Asserting the result here makes a test fail at login rather than later with a session
        /// fault; the server keeps the user per session, so later calls must go through this same
        /// client.
        /// </summary>
        private static KSlGrsel Ingresar(string direccion)
        {
            KSlGrsel cliente = new KSlGrsel();
            cliente.Set_Appserver(direccion, Servicio);
            object salida;
            string error;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
            return cliente;
        }

        [Fact]
        public void ProgramLoginDevuelveElUsuarioOElError()
        {
            KSlGrsel cliente = new KSlGrsel();
            cliente.Set_Appserver(Direccion, Servicio);
            object salida;
            string error;
            // A rejected login returns 1 and the server's text, and the same session can still log
            // in two lines down.
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "ana", "mala" }, out salida, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
            Assert.Equal(new object[] { "ana" }, salida);
        }

        [Fact]
        public void GenericDevuelveLoCalculadoYEnviaDBNullComoVacio()
        {
            KSlGrsel cliente = Ingresar(Direccion);
            object salida;
            Assert.Equal(2, cliente.Generic(new object[] { "a", 5 }, out salida));
            Assert.Equal(new object[] { "a", 5 }, salida);
            // DBNull is expected to reach the server as a one-element array holding "", so the
            // echoed length is 1.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
        }

        [Fact]
        public void BuscarFechaServidorDevuelveSuReloj()
        {
            // Servidor answers with DateTime.Now in this same process, so the one-minute window
            // covers only the round trip.
            Assert.InRange(Ingresar(Direccion).BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasLlegaAlServidorConLaSesion()
        {
            Ingresar(Direccion).ActualizarSalidas("PRG01");
            // The logged line is the session's user, a space and the program code.
            Assert.Contains("ana PRG01", Servidor.Registro);
        }

        [Fact]
        public void BuscarPathProgramaArregloDevuelveUnaRutaPorPrograma()
        {
            object salida;
            Ingresar(Direccion).BuscarPathProgramaArreglo(new object[] { "NOM", "CON" }, "-p", "A", "ana", out salida);
            // Each program becomes type/code/program, a space and the params, in input order:
            // "NOM" gives "A/ana/NOM -p".
            Assert.Equal(new object[] { "A/ana/NOM -p", "A/ana/CON -p" }, salida);
        }

        [Fact]
        public void GenerarRMTDevuelveLaRespuestaDelServidor()
        {
            Assert.Equal(3, Ingresar(Direccion).GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresaQuedaEnLaSesion()
        {
            KSlGrsel cliente = Ingresar(Direccion);
            cliente.AsignaEmpresa(new object[] { "E01" });
            object salida;
            string error;
            // Element 2 of EjecutarSQL's answer is the session's company, set one call earlier.
            cliente.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error);
            Assert.Equal("E01", ((object[])salida)[2]);
        }

        [Fact]
        public void EjecutarSQLDevuelveLaRespuestaDelServidor()
        {
            object salida;
            string error;
            Assert.Equal(0, Ingresar(Direccion).EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            // A fresh session has no company yet, so the third element is the server's initial "".
            Assert.Equal(new object[] { "SELECT 1", "ana", "" }, salida);
            Assert.Equal("", error);
        }

        [Fact]
        public void LlamadasDeIAppServerTrabajanSobreLasFilas()
        {
            KSlGrsel cliente = Ingresar(Direccion);
            object owner = null;
            int errores;
            // The server returns null; the client is expected to give DBNull. Each delta is stored
            // as one row of the provider.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("Clientes", "1;Ana", 0, out errores, ref owner));
            cliente.AS_ApplyUpdates("Clientes", "2;Luis", 0, out errores, ref owner);
            object parametros = 5;
            int leidos;
            // Count 1 keeps only the first row; OwnerData comes back as the quoted command and the
            // quoted params array, the int 5 shown as "5".
            Assert.Equal("1;Ana", cliente.AS_GetRecords("Clientes", 1, out leidos, 0, "SELECT", ref parametros, ref owner));
            Assert.Equal("\"SELECT\" [\"5\"]", owner);
            Assert.Equal("", parametros);
            parametros = DBNull.Value;
            // A negative Count skips the Take, so both rows come back joined by a newline and
            // RecsOut is 2; a null command and DBNull params are expected to arrive as "" and
            // [""].
            Assert.Equal("1;Ana\n2;Luis", cliente.AS_GetRecords("Clientes", -1, out leidos, 0, null, ref parametros, ref owner));
            Assert.Equal(2, leidos);
            Assert.Equal("\"\" [\"\"]", owner);
            Assert.Contains("Clientes", ((string)cliente.AS_GetProviderNames()).Split(','));
            Assert.Equal(2, cliente.AS_GetParams("Clientes", ref owner));
            // Row is a zero-based index into the stored rows, so 1 picks the second delta.
            Assert.Equal("2;Luis", cliente.AS_RowRequest("Clientes", 1, 0, ref owner));
            // The row count, a space and Data formatted, with DBNull again arriving as [""].
            Assert.Equal("2 [\"\"]", cliente.AS_DataRequest("Clientes", DBNull.Value));
            parametros = null;
            // AS_Execute answers nothing, so its effect is checked in the log as provider, space,
            // command.
            cliente.AS_Execute("Clientes", "DELETE", ref parametros, ref owner);
            Assert.Contains("Clientes DELETE", Servidor.Registro);
        }

        [Fact]
        public void DisposeCierraElCanal()
        {
            KSlGrsel cliente = Ingresar(Direccion);
            cliente.Dispose();
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => cliente.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void UnFaultDelServidorLlegaComoCOMExceptionConSuTexto()
        {
            object owner = null;
            // Filas faults on a provider never written; the fault text is expected unchanged as
            // the COMException message.
            Assert.Equal("Proveedor desconocido: Ninguno", Assert.Throws<COMException>(() => Ingresar(Direccion).AS_GetParams("Ninguno", ref owner)).Message);
        }

        /// <summary>
        /// Closes the host and opens it again on the same address, so the client's channel is lost.
        /// </summary>
        private static void Reiniciar(ref ServiceHost host, string direccion)
        {
            host.Close();
            // The new host starts with sessions that have no user, while the static users and rows
            // survive.
            host = Servidor.Abrir(direccion, Servicio);
        }

        [Fact]
        public void EjecutarSQLYAS_GetRecordsReconectanEIngresanDeNuevo()
        {
            string direccion = DireccionLibre();
            ServiceHost host = Servidor.Abrir(direccion, Servicio);
            KSlGrsel cliente = Ingresar(direccion);
            object owner = null;
            int errores;
            cliente.AS_ApplyUpdates("Reconexion", "1;Ana", 0, out errores, ref owner);
            Reiniciar(ref host, direccion);
            object salida;
            string error;
            // The first call after the restart is expected to fail and the next to succeed;
            // EjecutarSQL faults on a session that has not logged in, so an answer carrying the
            // user shows the client logged in again on the new host.
            Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal("ana", ((object[])salida)[1]);
            Reiniciar(ref host, direccion);
            object parametros = DBNull.Value;
            int leidos;
            // Here the first call after the restart must succeed; the row written before both
            // restarts is still in the static dictionary, and Filas checks login first.
            Assert.Equal("1;Ana", cliente.AS_GetRecords("Reconexion", -1, out leidos, 0, null, ref parametros, ref owner));
            host.Close();
        }

        /// <summary>
        /// Holds the lock that the server's call waits on for two seconds, past the client's
        /// one-second timeout, so the server applies the call after the client has given up.
        /// </summary>
        private static Thread Retener(KSlGrsel cliente, object candado)
        {
            ((IContextChannel)typeof(KSlGrsel).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cliente)).OperationTimeout = TimeSpan.FromSeconds(1);
            // Waiting for the event makes sure the holder owns the lock before the request is
            // sent, so the server call blocks past the timeout.
            ManualResetEventSlim tomado = new ManualResetEventSlim();
            Thread retenedor = new Thread(() => { lock (candado) { tomado.Set(); Thread.Sleep(2000); } });
            retenedor.Start();
            tomado.Wait();
            return retenedor;
        }

        [Fact]
        public void AS_ApplyUpdatesYEjecutarSQLVencidosNoSeRepiten()
        {
            // Its own host: under Mono, a late reply to an aborted channel can make the host lose a later connection.
            string direccion = DireccionLibre();
            ServiceHost host = Servidor.Abrir(direccion, Servicio);
            KSlGrsel cliente = Ingresar(direccion);
            object owner = null;
            int errores;
            // AS_ApplyUpdates locks Proveedores, so holding it delays the call past the one-second
            // timeout.
            Thread retenedor = Retener(cliente, Servidor.Proveedores);
            Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => cliente.AS_ApplyUpdates("Vencida", "1;Ana", 0, out errores, ref owner)).Message);
            // Join returns only after the lock is released, so the late server call can go on
            // before the next step.
            retenedor.Join();
            object salida;
            string error;
            // EjecutarSQL blocks in Registrar, which locks Registro.
            retenedor = Retener(cliente, Servidor.Registro);
            Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "UPDATE vencido" }, out salida, out error)).Message);
            retenedor.Join();
            // The same client is expected to serve a normal call after both timeouts.
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            host.Close();
        }

        [Fact]
        public void GenericYAS_ExecuteNoReintentan()
        {
            string direccion = DireccionLibre();
            ServiceHost host = Servidor.Abrir(direccion, Servicio);
            KSlGrsel generico = Ingresar(direccion);
            KSlGrsel ejecutor = Ingresar(direccion);
            object owner = null;
            int errores;
            // Creating the provider before the restart means a repeated AS_Execute on a logged-in
            // session would pass Filas and log its line.
            ejecutor.AS_ApplyUpdates("SinReintento", "1;Ana", 0, out errores, ref owner);
            Reiniciar(ref host, direccion);
            object salida;
            Assert.Throws<COMException>(() => generico.Generic(new object[] { "a" }, out salida));
            object parametros = null;
            Assert.Throws<COMException>(() => ejecutor.AS_Execute("SinReintento", "DELETE", ref parametros, ref owner));
            // With the provider present, the missing line shows AS_Execute was not sent again
            // after the failure.
            Assert.DoesNotContain("SinReintento DELETE", Servidor.Registro);
            host.Close();
        }

        [Fact]
        public void UnIngresoRechazadoAlReconectarLanzaCOMException()
        {
            string direccion = DireccionLibre();
            ServiceHost host = Servidor.Abrir(direccion, Servicio);
            Servidor.Usuarios["luis"] = "uno";
            KSlGrsel cliente = new KSlGrsel();
            cliente.Set_Appserver(direccion, Servicio);
            object salida;
            string error;
            cliente.ProgramLogin(new object[] { "luis", "uno" }, out salida, out error);
            // Usuarios is static, so the restarted host rejects the password the client logged in
            // with.
            Servidor.Usuarios["luis"] = "dos";
            Reiniciar(ref host, direccion);
            // The server's rejection text is expected as the COMException's message, from the
            // first call after the restart.
            Assert.Equal("Usuario o clave incorrectos", Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error)).Message);
            host.Close();
        }
    }
}
