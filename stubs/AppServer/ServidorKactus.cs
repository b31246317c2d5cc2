// Stand-in for the Kactus application server (contract IKNmIcpjtWCF), the host program behind
// AppServerGateway: a plain WCF service that answers from what it receives, to let the gateway run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using Gateway.ServiceReference;

namespace AppServer
{
    // Mono sends a FaultException's own text only with the exception details on.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKactus : IGatewayWcf
    {
        private static Dictionary<string, List<string>> proveedores = new Dictionary<string, List<string>>();
        private string usuario;
        private object empresa = "";

        public static void Main(string[] args)
        {
            using (ServiceHost host = Abrir(int.Parse(args[0])))
            {
                Console.WriteLine("Servidor Kactus en el puerto " + args[0] + "; Enter para terminar");
                Console.ReadLine();
            }
        }

        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorKactus));
            host.AddServiceEndpoint(typeof(IGatewayWcf), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/");
            host.Open();
            return host;
        }

        private void Recibir(string llamada)
        {
            Console.WriteLine(llamada);
            if (usuario == null)
            {
                throw new FaultException("La sesion no ha ingresado: " + llamada);
            }
        }

        private static List<string> Registros(string proveedor)
        {
            if (!proveedores.ContainsKey(proveedor))
            {
                proveedores[proveedor] = new List<string>();
            }
            return proveedores[proveedor];
        }

        private static byte[] Paquete(IEnumerable<string> registros)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", registros));
        }

        private object[] Responder(object[] datos)
        {
            return new object[] { usuario, empresa }.Concat(datos).ToArray();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin " + pDataIN[0]);
            pDataOUT = null;
            pStError = null;
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])) || string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pStError = "Usuario o clave vacios";
                return 1;
            }
            usuario = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Recibir("AS_ApplyUpdates " + ProviderName);
            Registros(ProviderName).AddRange(Encoding.UTF8.GetString((byte[])Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Recibir("AS_GetRecords " + ProviderName);
            List<string> registros = Registros(ProviderName);
            registros = registros.Take(Count == -1 ? registros.Count : Count).ToList();
            RecsOut = registros.Count;
            return Paquete(registros);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Recibir("AS_DataRequest " + ProviderName);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Recibir("AS_GetProviderNames");
            return string.Join("\n", proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Recibir("AS_GetParams " + ProviderName);
            return Registros(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Recibir("AS_RowRequest " + ProviderName);
            return Paquete(Registros(ProviderName).Where(r => r.StartsWith(Convert.ToString(Row))));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Recibir("AS_Execute " + ProviderName);
            Params = Registros(ProviderName).RemoveAll(r => r.Contains(CommandText));
        }

        public DateTime BuscarFechaServidor()
        {
            Recibir("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Recibir("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Recibir("BuscarPathProgramaArreglo " + pStCodUsua);
            pDataOUT = Responder(pArrPrograma);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Recibir("GenerarRMT");
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Recibir("AsignaEmpresa " + pDataIN[0]);
            empresa = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Recibir("Generic");
            pDataOUT = Responder(pDataIN);
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibir("EjecutarSQL " + pDataIN[0]);
            return Procesar(pDataIN, out pDataOUT, out pStError);
        }

        public int procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Recibir("procesar " + pDataIn[0]);
            return Procesar(pDataIn, out pDataOut, out pStError);
        }

        private int Procesar(object[] datos, out object[] salida, out string error)
        {
            salida = Responder(datos);
            error = null;
            if (string.IsNullOrEmpty(Convert.ToString(datos[0])))
            {
                error = "La primera instruccion esta vacia";
                return 1;
            }
            return 0;
        }
    }
}
