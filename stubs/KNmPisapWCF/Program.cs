// Stand-in for the application server that KNmPisapBD forwards to: a small WCF service over
// net.tcp that keeps each session's state and answers from one in-memory SQLite database.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using Mono.Data.Sqlite;
using KNmPisapBD.ServiceReference;

namespace KNmPisapWCF
{
    public static class Programa
    {
        public static void Main(string[] args)
        {
            ServiceHost host = Abrir(int.Parse(args[0]));
            Console.WriteLine("Escuchando en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service at the address that ServiceWrapper builds for ("localhost", port).
        /// </summary>
        public static ServiceHost Abrir(int port)
        {
            ServiceHost host = new ServiceHost(typeof(Servidor), new Uri("net.tcp://localhost:" + port));
            host.AddServiceEndpoint(typeof(IKNmPisapWCF), new NetTcpBinding(SecurityMode.None), typeof(IKNmPisapWCF).Name);
            host.Open();
            return host;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKNmPisapWCF
    {
        private static readonly SqliteConnection Base = AbrirBase();
        private string usuario;
        private string empresa;
        private string programa;
        private int procesados;

        private static SqliteConnection AbrirBase()
        {
            SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            return conexion;
        }

        private static void Registrar(string operacion)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + operacion);
        }

        /// <summary>
        /// Runs the SQL under the lock with its values as parameters @p0, @p1, ... and returns
        /// the column names and the rows read, at most max rows when max is not negative.
        /// </summary>
        private static List<object[]> Consultar(string sql, int max, out string[] columnas, params object[] valores)
        {
            List<object[]> filas = new List<object[]>();
            lock (Base)
            {
                using (SqliteCommand comando = new SqliteCommand(sql, Base))
                {
                    for (int i = 0; i < valores.Length; i++)
                        comando.Parameters.AddWithValue("@p" + i, valores[i]);
                    using (SqliteDataReader lector = comando.ExecuteReader())
                    {
                        columnas = new string[lector.FieldCount];
                        for (int i = 0; i < columnas.Length; i++)
                            columnas[i] = lector.GetName(i);
                        while ((max < 0 || filas.Count < max) && lector.Read())
                        {
                            object[] fila = new object[lector.FieldCount];
                            for (int i = 0; i < fila.Length; i++)
                                fila[i] = lector.IsDBNull(i) ? null : lector.GetValue(i);
                            filas.Add(fila);
                        }
                    }
                }
            }
            return filas;
        }

        private static List<object[]> ConsultarAS(string sql, int max, out string[] columnas, params object[] valores)
        {
            try
            {
                return Consultar(sql, max, out columnas, valores);
            }
            catch (Exception e)
            {
                throw new FaultException(e.Message);
            }
        }

        private static string Texto(List<object[]> filas)
        {
            List<string> lineas = new List<string>();
            foreach (object[] fila in filas)
                lineas.Add(string.Join("\t", fila));
            return string.Join("\n", lineas);
        }

        private static string Tabla(string ProviderName)
        {
            return "\"" + ProviderName.Replace("\"", "\"\"") + "\"";
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates " + ProviderName);
            List<string> errores = new List<string>();
            foreach (string linea in ((string)Delta).Split('\n'))
            {
                if (MaxErrors >= 0 && errores.Count > MaxErrors)
                    break;
                string[] valores = linea.Split('\t');
                string[] marcas = new string[valores.Length];
                for (int i = 0; i < valores.Length; i++)
                    marcas[i] = "@p" + i;
                try
                {
                    Consultar("INSERT INTO " + Tabla(ProviderName) + " VALUES (" + string.Join(", ", marcas) + ")", -1, out _, valores);
                }
                catch (SqliteException e)
                {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords " + ProviderName);
            List<object[]> filas = ConsultarAS(CommandText == "" ? "SELECT * FROM " + Tabla(ProviderName) : CommandText, Count, out _);
            RecsOut = filas.Count;
            return Texto(filas);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest " + ProviderName);
            List<object[]> filas = ConsultarAS((string)Data[0], 1, out _);
            return filas.Count == 0 ? null : filas[0][0];
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames");
            List<object[]> filas = ConsultarAS("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", -1, out _);
            return string.Join(",", filas.ConvertAll(f => (string)f[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams " + ProviderName);
            string[] columnas;
            ConsultarAS("SELECT * FROM " + Tabla(ProviderName), 0, out columnas);
            return string.Join("\t", columnas);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest " + ProviderName);
            return Texto(ConsultarAS("SELECT * FROM " + Tabla(ProviderName) + " WHERE rowid = @p0", 1, out _, Row));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute " + ProviderName);
            ConsultarAS(CommandText, -1, out _);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("ProgramLogin " + pDataIN[0]);
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Usuario vacío: ingreso rechazado";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic");
            List<object> salida = new List<object> { usuario, empresa, programa };
            salida.AddRange(pDataIN);
            pDataOUT = salida.ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas " + pStCodProg);
            programa = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo");
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
                pDataOUT[i] = pStCodUsua + "/" + pArrPrograma[i] + pStParams;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT");
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa " + pDataIN[0]);
            empresa = (string)pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL " + pDataIN[0]);
            pStError = "";
            try
            {
                pDataOUT = new List<object>(Consultar((string)pDataIN[0], -1, out _)).ToArray();
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = null;
                pStError = e.Message;
                return 1;
            }
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Registrar("Procesar");
            procesados += pDataIn.Length;
            pDataOut = new object[] { procesados };
            pStError = "";
            return 0;
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Registrar("Progreso");
            pDataOut = new object[] { procesados };
            pStError = "";
            return 0;
        }
    }
}
