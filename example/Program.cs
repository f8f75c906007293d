// Does the COM client's part: creates the library, points it at the application server, logs in
// and makes two calls. Usage: example <host> <port> <user> <password>
using System;
using KNmPisapBD;

namespace Ejemplo
{
    public static class Programa
    {
        public static int Main(string[] args)
        {
            KNmPisap servidor = new KNmPisap();
            servidor.Set_Appserver(args[0], args[1]);
            object datosSalida;
            string error;
            int resultado = servidor.ProgramLogin(new object[] { args[2], args[3] }, out datosSalida, out error);
            Console.WriteLine("Login: " + resultado + (resultado == 1 ? " (rechazado: " + error + ")" : ""));
            if (resultado != 1)
            {
                Console.WriteLine("Fecha del servidor: " + servidor.BuscarFechaServidor());
                Console.WriteLine("Proveedores: " + servidor.AS_GetProviderNames());
            }
            servidor.Dispose();
            return resultado;
        }
    }
}
