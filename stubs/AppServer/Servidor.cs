// Stand-in for the application server behind IKSlGrselWCF, a whole program of its own that can't
// be had here. It hosts the library's own contract over net.tcp, one instance per session, so
// KSlGrsel's jobs run from their start. Each answer is computed from what the session sent or
// from its state. Run as: mono AppServer.exe host:port service user:password...
// Mono leaves out an operation's known types, so an object-typed argument or answer can carry
// only plain values (text, numbers, byte arrays such as data packets), never object[]: a row is
// one such value, and answers that hold several are text.
namespace AppServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using KSlGrselBD.ServiceReference;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKSlGrselWCF
    {
        public static readonly Dictionary<string, string> Usuarios = new Dictionary<string, string>();
        /// <summary>
        /// Rows by provider name, shared by every session.
        /// </summary>
        public static readonly Dictionary<string, List<object>> Proveedores = new Dictionary<string, List<object>>();
        /// <summary>
        /// Program codes and commands that reached the server, in order.
        /// </summary>
        public static readonly List<string> Registro = new List<string>();

        private string usuario;
        private string empresa = "";

        public static ServiceHost Abrir(string hostPuerto, string servicio)
        {
            ServiceHost host = new ServiceHost(typeof(Servidor));
            host.AddServiceEndpoint(typeof(IKSlGrselWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + hostPuerto + "/" + servicio);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            foreach (string par in args.Skip(2))
            {
                string[] partes = par.Split(new[] { ':' }, 2);
                Usuarios[partes[0]] = partes[1];
            }
            ServiceHost host = Abrir(args[0], args[1]);
            Console.WriteLine("Escuchando en net.tcp://" + args[0] + "/" + args[1]);
            while (Console.ReadLine() != null)
            {
            }
            host.Close();
        }

        private void Ingresado()
        {
            if (usuario == null)
            {
                throw new FaultException("La sesion no ha ingresado");
            }
        }

        private object[] Filas(string ProviderName)
        {
            Ingresado();
            lock (Proveedores)
            {
                if (!Proveedores.ContainsKey(ProviderName))
                {
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
                }
                return Proveedores[ProviderName].ToArray();
            }
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo != null ? "[" + string.Join(", ", arreglo.Select(Texto)) + "]" : valor == null ? "null" : "\"" + valor + "\"";
        }

        private static void Registrar(string texto)
        {
            lock (Registro)
            {
                Registro.Add(texto);
            }
            Console.WriteLine(texto);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Ingresado();
            lock (Proveedores)
            {
                if (!Proveedores.ContainsKey(ProviderName))
                {
                    Proveedores[ProviderName] = new List<object>();
                }
                Proveedores[ProviderName].Add(Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] filas = Filas(ProviderName);
            if (Count >= 0)
            {
                filas = filas.Take(Count).ToArray();
            }
            RecsOut = filas.Length;
            OwnerData = Texto(CommandText) + " " + Texto(Params);
            return string.Join("\n", filas);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Filas(ProviderName).Length + " " + Texto(Data);
        }

        public object AS_GetProviderNames()
        {
            Ingresado();
            lock (Proveedores)
            {
                return string.Join(",", Proveedores.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Filas(ProviderName).Length;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Filas(ProviderName)[Convert.ToInt32(Row)];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Filas(ProviderName);
            Registrar(ProviderName + " " + CommandText);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string clave;
            pDataOUT = null;
            pStError = "";
            lock (Usuarios)
            {
                if (!Usuarios.TryGetValue(Convert.ToString(pDataIN[0]), out clave) || clave != Convert.ToString(pDataIN[1]))
                {
                    pStError = "Usuario o clave incorrectos";
                    return 1;
                }
            }
            usuario = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Ingresado();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Ingresado();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Ingresado();
            Registrar(usuario + " " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Ingresado();
            pDataOUT = pArrPrograma.Select(programa => (object)(pStTipUsua + "/" + pStCodUsua + "/" + programa + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Ingresado();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Ingresado();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Ingresado();
            Registrar(usuario + " " + pDataIN[0]);
            pDataOUT = new object[] { pDataIN[0], usuario, empresa };
            pStError = "";
            return 0;
        }
    }
}
