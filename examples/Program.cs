// Does the Delphi MIDAS client's part: host, port, user and password from the arguments.
using System;
using System.Text;
using Gateway;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The using block disposes the gateway on both exits, including the early return after
            // a rejected login.
            using (AppServerGateway gateway = new AppServerGateway())
            {
                gateway.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                // Zero means logged in; any other code comes with the reason in error, and datos
                // is not read then.
                int codigo = gateway.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
                if (codigo != 0)
                {
                    Console.WriteLine("Ingreso rechazado: " + codigo + " " + error);
                    return;
                }
                Console.WriteLine("Ingreso: " + ((object[])datos)[0]);

                object owner = null;
                // The ref arguments need variables: DBNull.Value stands for no parameters and null
                // for no owner data.
                object parametros = DBNull.Value;
                int errores, registros;
                // The delta is UTF-8 text with one record per line, and MaxErrors is 0.
                gateway.AS_ApplyUpdates("Empleados", Encoding.UTF8.GetBytes("1 Ana\n2 Luis\n3 Marta"), 0, out errores, ref owner);
                Console.WriteLine("Escritos, errores: " + errores);
                // A Count of -1 asks for every record; the result is the records as UTF-8 bytes
                // joined by newlines, and registros gets their count.
                byte[] paquete = (byte[])gateway.AS_GetRecords("Empleados", -1, out registros, 0, null, ref parametros, ref owner);
                Console.WriteLine("Leidos " + registros + ":\n" + Encoding.UTF8.GetString(paquete));
                Console.WriteLine("Fecha del servidor: " + gateway.BuscarFechaServidor());
            }
        }
    }
}
