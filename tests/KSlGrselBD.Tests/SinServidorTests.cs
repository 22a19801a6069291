namespace KSlGrselBD.Tests
{
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using Xunit;

    public class SinServidorTests
    {
        [Fact]
        public void LlamadaAntesDeSetAppserverLanzaCOMException()
        {
            Assert.Throws<COMException>(() => new KSlGrsel().BuscarFechaServidor());
        }

        /// <summary>
        /// Mono's channel connects already in Set_Appserver, so the port listens for that step
        /// and nothing listens on it any more when ProgramLogin runs.
        /// </summary>
        [Fact]
        public void ProgramLoginSinServidorDevuelveUnoConElError()
        {
            TcpListener puerto = new TcpListener(IPAddress.Loopback, 0);
            puerto.Start();
            KSlGrsel cliente = new KSlGrsel();
            cliente.Set_Appserver("127.0.0.1:" + ((IPEndPoint)puerto.LocalEndpoint).Port, "KSlGrselWCF");
            puerto.AcceptSocket().Close();
            puerto.Stop();
            object salida;
            string error;
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
            Assert.False(string.IsNullOrEmpty(error));
        }
    }
}
