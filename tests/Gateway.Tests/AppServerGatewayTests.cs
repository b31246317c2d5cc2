/*
 * Runs AppServerGateway end to end against an in-process ServidorKactus WCF host. xUnit builds a
 * new instance for each test, so every test first opens the host on a fixed port, connects a
 * gateway and logs in as "ana", and afterwards disposes the gateway and closes the host. Server
 * faults, timeouts and disconnected calls are all expected to reach the caller as COMException.
 * The host shares this process's Console, so swapping Console.Out lets tests read the server's
 * call log and stall chosen calls past a shortened client timeout.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using AppServer;
using Xunit;

namespace Gateway.Tests
{
    public class AppServerGatewayTests : IDisposable
    {
        private const int Puerto = 18765;
        /// <summary>
        /// Field initializers run in textual order, so the host is listening before Conectar points
        /// the gateway at it; the port is fixed, so each test's host must be closed before the next
        /// one opens.
        /// </summary>
        private ServiceHost host = ServidorKactus.Abrir(Puerto);
        private AppServerGateway gateway = Conectar();
        private object owner = null;
        private int codigo;
        private object datos;
        private string error;

        public AppServerGatewayTests()
        {
            // Every other test depends on this login, because the server faults any call from a
            // session that has no user.
            codigo = gateway.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error);
        }

        /// <summary>
        /// The gateway goes first, while the host is still up. SeDesconecta has already disposed
        /// it, so a second Dispose must not throw.
        /// </summary>
        public void Dispose()
        {
            gateway.Dispose();
            host.Close();
        }

        /// <summary>
        /// Leaves the gateway without a login, for tests that need a second or unauthenticated
        /// session.
        /// </summary>
        private static AppServerGateway Conectar()
        {
            AppServerGateway nuevo = new AppServerGateway();
            nuevo.Set_Appserver("localhost", Puerto.ToString());
            return nuevo;
        }

        private void Escribir(string proveedor, string registros)
        {
            int errores;
            // The stub server returns null from AS_ApplyUpdates, and the gateway is expected to
            // hand that back as DBNull.Value.
            Assert.Equal(DBNull.Value, gateway.AS_ApplyUpdates(proveedor, Encoding.UTF8.GetBytes(registros), 0, out errores, ref owner));
            Assert.Equal(0, errores);
        }

        private string Leer(string proveedor, int cantidad, object parametros)
        {
            int registros;
            byte[] paquete = (byte[])gateway.AS_GetRecords(proveedor, cantidad, out registros, 0, null, ref parametros, ref owner);
            // Callers pass both DBNull.Value and object arrays, and the gateway is expected to
            // leave an empty string in the ref argument either way.
            Assert.Equal("", parametros);
            // Gives "count:records", for example "2:1 Ana\n2 Luis" for two records.
            return registros + ":" + Encoding.UTF8.GetString(paquete);
        }

        // Demora al servidor en la llamada dada mas que el plazo del cliente, y cuenta cuantas veces la recibio.
        private class Demora : StringWriter
        {
            private string llamada;

            public Demora(string llamada)
            {
                this.llamada = llamada;
            }

            /// <summary>
            /// Overrides the string overload, which the server's Console.WriteLine(string) reaches
            /// through Console's synchronized wrapper.
            /// </summary>
            public override void WriteLine(string linea)
            {
                base.WriteLine(linea);
                if (linea.StartsWith(llamada))
                {
                    // The sleep runs on the server's thread before the call does its work, and it
                    // outlasts the 1 s timeout Vencer sets, so the client gives up first.
                    Thread.Sleep(2000);
                }
            }
        }

        private int Vencer(string llamada, Action accion)
        {
            // Reads the private field "com" by reflection and treats it as the WCF channel;
            // renaming that field or changing its type breaks every test that uses Vencer.
            IContextChannel canal = (IContextChannel)typeof(AppServerGateway).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gateway);
            canal.OperationTimeout = TimeSpan.FromSeconds(1);
            TextWriter consola = Console.Out;
            Demora demora = new Demora(llamada);
            // Console.Out is process wide, so the server's log lines land in demora.
            Console.SetOut(demora);
            try
            {
                Assert.Throws<COMException>(accion);
            }
            finally
            {
                // Restored in finally, so a failed assertion cannot leave later code writing into
                // a sleeping writer.
                Console.SetOut(consola);
            }
            // A count of 1 shows that the gateway did not resend the call after it timed out.
            // Splitting on '\n' may leave '\r' at the end of each line, which does not affect
            // StartsWith.
            return demora.ToString().Split('\n').Count(l => l.StartsWith(llamada));
        }

        [Fact]
        public void ConectaEIngresa()
        {
            Assert.Equal(0, codigo);
            Assert.Equal(new object[] { "ana" }, datos);
        }

        [Fact]
        public void LeeDeUnProveedor()
        {
            // Each test uses its own provider name, because the server keeps records in a static
            // dictionary that survives across tests and host restarts.
            Escribir("Lectura", "1 Ana\n2 Luis\n3 Marta");
            // A count of 2 takes the first two records in insertion order, and -1 takes all three.
            Assert.Equal("2:1 Ana\n2 Luis", Leer("Lectura", 2, DBNull.Value));
            Assert.Equal("3:1 Ana\n2 Luis\n3 Marta", Leer("Lectura", -1, new object[] { "x" }));
            // The stub answers AS_GetParams with the provider's record count.
            Assert.Equal(3, gateway.AS_GetParams("Lectura", ref owner));
            Assert.Equal("2 Luis", Encoding.UTF8.GetString((byte[])gateway.AS_RowRequest("Lectura", "2", 0, ref owner)));
        }

        [Fact]
        public void EscribeEnUnProveedor()
        {
            Escribir("Escritura", "1 Ana\n2 Luis\n3 Luisa");
            object parametros = "";
            // Removes every record containing "Luis", which matches "2 Luis" and "3 Luisa", and
            // returns that count, 2, through parametros.
            gateway.AS_Execute("Escritura", "Luis", ref parametros, ref owner);
            Assert.Equal(2, parametros);
            Assert.Equal("1:1 Ana", Leer("Escritura", -1, DBNull.Value));
            // The write times out, so the assertions inside Escribir never run.
            Assert.Equal(1, Vencer("AS_ApplyUpdates", () => Escribir("Escritura", "4 Eva")));
        }

        [Fact]
        public void ListaLosProveedores()
        {
            Escribir("Cargos", "Gerente");
            // Contains is used rather than an exact list, because providers written by other tests
            // stay listed.
            Assert.Contains("Cargos", ((string)gateway.AS_GetProviderNames()).Split('\n'));
        }

        [Fact]
        public void AtiendeUnaPeticionPropia()
        {
            Assert.Equal("a,b", gateway.AS_DataRequest("Peticion", new object[] { "a", "b" }));
            // The stub joins the array it receives, and string.Join would throw on a null array,
            // so DBNull.Value must reach the server as an array that joins to "".
            Assert.Equal("", gateway.AS_DataRequest("Peticion", DBNull.Value));
        }

        [Fact]
        public void BuscaLaFechaDelServidor()
        {
            Assert.InRange(gateway.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AsignaLaEmpresa()
        {
            // The company is kept per server session and starts as "", which Generic then places
            // after the user.
            gateway.AsignaEmpresa(new object[] { "Acme" });
            gateway.Generic(new object[] { "x" }, out datos);
            Assert.Equal(new object[] { "ana", "Acme", "x" }, datos);
        }

        [Fact]
        public void BuscaRutasYActualizaSalidas()
        {
            gateway.BuscarPathProgramaArreglo(new object[] { "KNm" }, "", "A", "ana", out datos);
            Assert.Equal(new object[] { "ana", "", "KNm" }, datos);
            // ActualizarSalidas returns nothing, so the server's log line is the only evidence
            // that the call arrived.
            TextWriter consola = Console.Out;
            StringWriter salida = new StringWriter();
            Console.SetOut(salida);
            try
            {
                gateway.ActualizarSalidas("KNm01");
            }
            finally
            {
                Console.SetOut(consola);
            }
            Assert.Contains("ActualizarSalidas KNm01", salida.ToString());
        }

        [Fact]
        public void EjecutaSQL()
        {
            Assert.Equal(0, gateway.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal(new object[] { "ana", "", "SELECT 1" }, datos);
            Assert.Equal(1, gateway.EjecutarSQL(new object[] { "" }, out datos, out error));
            Assert.Equal("La primera instruccion esta vacia", error);
            Assert.Equal(1, Vencer("EjecutarSQL", () => gateway.EjecutarSQL(new object[] { "UPDATE x" }, out datos, out error)));
        }

        [Fact]
        public void ProcesaDeFormaGenerica()
        {
            Assert.Equal(2, gateway.Generic(new object[] { "x", "y" }, out datos));
            Assert.Equal(new object[] { "ana", "", "x", "y" }, datos);
            // The stub returns the array length, so 1 means DBNull.Value arrived as a one-element
            // array.
            Assert.Equal(1, gateway.Generic(DBNull.Value, out datos));
            Assert.Equal(0, gateway.procesar(new object[] { "p" }, out datos, out error));
            Assert.Equal(new object[] { "ana", "", "p" }, datos);
            Assert.Equal(3, gateway.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void SeDesconecta()
        {
            gateway.Dispose();
            // After Dispose, calls are expected to fail with COMException rather than reconnect.
            Assert.Throws<COMException>(() => gateway.BuscarFechaServidor());
        }

        [Fact]
        public void RechazaUnIngresoSinClave()
        {
            Assert.Equal(1, gateway.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
            Assert.Equal("Usuario o clave vacios", error);
            host.Close();
            // With the host closed, the connection failure is expected as return code 1, not as an
            // exception.
            Assert.Equal(1, gateway.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error));
        }

        [Fact]
        public void EntregaLasFallasDelServidorComoCOMException()
        {
            AppServerGateway sinIngreso = Conectar();
            object parametros = DBNull.Value;
            int registros;
            // The server's FaultException text, such as "La sesion no ha ingresado:
            // AS_GetRecords", is expected inside the COMException message.
            Assert.Contains("La sesion no ha ingresado: AS_GetRecords", Assert.Throws<COMException>(() => sinIngreso.AS_GetRecords("Lectura", -1, out registros, 0, "", ref parametros, ref owner)).Message);
            Assert.Contains("La sesion no ha ingresado: BuscarFechaServidor", Assert.Throws<COMException>(() => sinIngreso.BuscarFechaServidor()).Message);
            sinIngreso.Dispose();
        }

        [Fact]
        public void VuelveAIngresarTrasReiniciarElServidor()
        {
            Escribir("Reinicio", "1 Ana");
            AppServerGateway otro = Conectar();
            otro.ProgramLogin(new object[] { "luis", "clave" }, out datos, out error);
            host.Close();
            // The restart discards the server sessions, but the static records survive. The read
            // below passes only if the gateway gets a new session holding a user, while otro is
            // expected to fail with the gateway's timeout message instead.
            host = ServidorKactus.Abrir(Puerto);
            Assert.Equal("1:1 Ana", Leer("Reinicio", -1, DBNull.Value));
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => otro.Generic(new object[] { "x" }, out datos)).Message);
            otro.Dispose();
        }
    }
}
