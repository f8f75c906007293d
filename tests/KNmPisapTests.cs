/*
 * Runs each xUnit test against a real WCF service host opened in the test process on a free
 * loopback port, with KNmPisap pointed at it through Set_Appserver. The constructor opens the host
 * and the client, and Dispose closes both, so every test starts with a new client session.
 * SoltarSesion closes and reopens the host on the same port. That ends the server's per-session
 * fields, but the SQLite database sits in a static field and keeps its tables, so each test
 * creates tables under names no other test uses. The assertions fix what the client is expected to
 * return or throw when the server answers, faults or has dropped the session.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmPisapBD;
using Xunit;

namespace KNmPisapBD.Tests
{
    /// <summary>
    /// Each test goes through KNmPisap and its net.tcp channel to the stand-in server, opened in
    /// this process on a free port.
    /// </summary>
    public class KNmPisapTests : IDisposable
    {
        private readonly int port;
        private ServiceHost host;
        private readonly KNmPisap cliente = new KNmPisap();

        public KNmPisapTests()
        {
            // Binding port 0 lets the operating system pick a free port, and stopping the listener
            // releases it so the host can take it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            port = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = KNmPisapWCF.Programa.Abrir(port);
            cliente.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            cliente.Dispose();
            // Abort tears the host down at once instead of waiting for open sessions to end, as
            // Close would.
            host.Abort();
        }

        private int Ingresar(string usuario, out object datos, out string error)
        {
            return cliente.ProgramLogin(new object[] { usuario, "clave" }, out datos, out error);
        }

        private object[] Generic(object entrada)
        {
            object salida;
            cliente.Generic(entrada, out salida);
            return (object[])salida;
        }

        private object[] Sql(string sql)
        {
            object salida;
            string error;
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { sql }, out salida, out error));
            return (object[])salida;
        }

        private void SoltarSesion()
        {
            // Closing the host ends the session the client holds, so the client's next call goes
            // over a dead channel. The reopened host starts new sessions with usuario, empresa,
            // programa and procesados all unset.
            host.Close(TimeSpan.FromSeconds(1));
            host = KNmPisapWCF.Programa.Abrir(port);
        }

        [Fact]
        public void ConectaEIngresa()
        {
            object datos;
            string error;
            Assert.Equal(0, Ingresar("ana", out datos, out error));
            Assert.Equal(new object[] { "ana" }, (object[])datos);
        }

        [Fact]
        public void IngresoRechazadoYRechazoAlReconectar()
        {
            object datos;
            string error;
            // An empty user name makes the server return 1 with a message and leaves usuario
            // unset.
            Assert.Equal(1, Ingresar("", out datos, out error));
            Assert.NotEmpty(error);
            SoltarSesion();
            // After a rejected login and a dropped session, the next call is expected to surface
            // as a COMException.
            Assert.Throws<COMException>(() => Sql("SELECT 1"));
        }

        [Fact]
        public void GenericEnviaElementos()
        {
            object salida;
            Assert.Equal(2, cliente.Generic(new object[] { 7, "x" }, out salida));
            // The server puts usuario, empresa and programa ahead of the inputs and returns the
            // input count. With nothing set yet, that gives three nulls, then 7 and "x", and a
            // return value of 2.
            Assert.Equal(new object[] { null, null, null, 7, "x" }, (object[])salida);
        }

        [Fact]
        public void BuscaFechaServidor()
        {
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizaSalidas()
        {
            cliente.ActualizarSalidas("P07");
            // Index 2 of the Generic output is programa, which ActualizarSalidas set in the same
            // session.
            Assert.Equal("P07", Generic(new object[0])[2]);
        }

        [Fact]
        public void AsignaEmpresa()
        {
            cliente.AsignaEmpresa(new object[] { "E01" });
            // Index 1 of the Generic output is empresa, which AsignaEmpresa set in the same
            // session.
            Assert.Equal("E01", Generic(new object[0])[1]);
        }

        [Fact]
        public void BuscaPathsDeProgramas()
        {
            object salida;
            cliente.BuscarPathProgramaArreglo(new object[] { "nomina", "ventas" }, "?a=1", "A", "usr", out salida);
            // Each path is pStCodUsua + "/" + name + pStParams, so "nomina" gives usr/nomina?a=1.
            // The server does not use pStTipUsua.
            Assert.Equal(new object[] { "usr/nomina?a=1", "usr/ventas?a=1" }, (object[])salida);
        }

        [Fact]
        public void GeneraRMT()
        {
            // GenerarRMT returns the number of elements sent.
            Assert.Equal(3, cliente.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutaSQLConFilasOError()
        {
            Sql("CREATE TABLE sql_j9 (id INTEGER, nombre TEXT)");
            Sql("INSERT INTO sql_j9 VALUES (1, 'uno')");
            // SQLite hands back INTEGER values as long, so the row reads back as 1L and "uno".
            Assert.Equal(new object[] { new object[] { 1L, "uno" } }, Sql("SELECT * FROM sql_j9"));
            object salida;
            string error;
            // A failing statement comes back as return value 1 plus the SQLite message, not as an
            // exception.
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "SELECT * FROM no_existe" }, out salida, out error));
            Assert.Contains("no_existe", error);
        }

        [Fact]
        public void ProcesaYEnlacePerdidoDaCero()
        {
            object salida;
            string error;
            Assert.Equal(0, cliente.Procesar(new object[] { 1, 2 }, out salida, out error));
            // procesados adds up the element counts within a session, so it is 2 after two
            // elements.
            Assert.Equal(new object[] { 2 }, (object[])salida);
            SoltarSesion();
            // After the session drop, Procesar is expected to return 0 with a non-empty error text
            // instead of throwing.
            Assert.Equal(0, cliente.Procesar(new object[] { 1 }, out salida, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void DaProgreso()
        {
            object salida;
            string error;
            cliente.Procesar(new object[] { 1, 2, 3 }, out salida, out error);
            Assert.Equal(0, cliente.Progreso(new object[0], out salida, out error));
            Assert.Equal(new object[] { 3 }, (object[])salida);
        }

        [Fact]
        public void ProveedoresDeDatos()
        {
            Sql("CREATE TABLE prov_j12 (id INTEGER, nombre TEXT)");
            Assert.Contains("prov_j12", (string)cliente.AS_GetProviderNames());
            int errores;
            object dueno = null;
            // The two tab-separated lines insert two rows. The server returns null when no insert
            // failed, and the client is expected to pass that on as DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("prov_j12", "1\tuno\n2\tdos", -1, out errores, ref dueno));
            Assert.Equal(0, errores);
            object parametros = new object[] { 1 };
            // An empty CommandText reads the whole table, and Count -1 sets no row limit. The rows
            // come back joined by tabs and newlines, and the ref Params is expected to come back
            // as an empty string.
            Assert.Equal("1\tuno\n2\tdos", cliente.AS_GetRecords("prov_j12", -1, out int leidos, 0, "", ref parametros, ref dueno));
            Assert.Equal(2, leidos);
            Assert.Equal("", parametros);
            // AS_GetParams reads zero rows and keeps only the column names.
            Assert.Equal("id\tnombre", cliente.AS_GetParams("prov_j12", ref dueno));
            // rowid 2 is the second row inserted, "2\tdos".
            Assert.Equal("2\tdos", cliente.AS_RowRequest("prov_j12", 2, 0, ref dueno));
            cliente.AS_Execute("prov_j12", "DELETE FROM prov_j12 WHERE id = 1", ref parametros, ref dueno);
            // After id 1 is deleted, one row remains, and the count arrives as a long.
            Assert.Equal(1L, cliente.AS_DataRequest("prov_j12", new object[] { "SELECT count(*) FROM prov_j12" }));
        }

        [Fact]
        public void EntradasDBNullVanComoVacio()
        {
            // A DBNull input is expected to reach the server as one empty string, which appears
            // after the three session fields.
            Assert.Equal(new object[] { null, null, null, "" }, Generic(DBNull.Value));
            Sql("CREATE TABLE nulos (id INTEGER)");
            Sql("INSERT INTO nulos VALUES (5)");
            object parametros = DBNull.Value;
            object dueno = null;
            // A null CommandText is expected to act like an empty one, so the table is read with
            // at most one row and returns "5".
            Assert.Equal("5", cliente.AS_GetRecords("nulos", 1, out int leidos, 0, null, ref parametros, ref dueno));
            Assert.Equal("", parametros);
            // DBNull Data is expected to reach the server as empty SQL, and the client raises that
            // failure as a COMException.
            COMException e = Assert.Throws<COMException>(() => cliente.AS_DataRequest("nulos", DBNull.Value));
            Assert.Contains("Empty SQL", e.Message);
        }

        [Fact]
        public void FallaDelServicioLlegaComoCOMException()
        {
            object parametros = "", dueno = null;
            // The server wraps the SQLite error in a FaultException, which is expected to arrive
            // as a COMException carrying the server's message.
            COMException e = Assert.Throws<COMException>(() => cliente.AS_GetRecords("x", -1, out int leidos, 0, "SELECT * FROM no_existe", ref parametros, ref dueno));
            Assert.Contains("no_existe", e.Message);
            // A FaultException leaves the WCF session channel usable, so the next call still
            // succeeds.
            Assert.Equal(3, cliente.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void SesionCaidaReconectaYReingresa()
        {
            object datos;
            string error;
            Ingresar("ana", out datos, out error);
            Sql("CREATE TABLE caida (id INTEGER)");
            SoltarSesion();
            // The first call after the drop fails. Generic then reports "ana" as usuario, which a
            // new session only has if the login was sent again.
            Assert.Throws<COMException>(() => Sql("INSERT INTO caida VALUES (1)"));
            Assert.Equal("ana", Generic(new object[0])[0]);
            SoltarSesion();
            object dueno = null, parametros = "";
            Assert.Throws<COMException>(() => cliente.AS_ApplyUpdates("caida", "2", -1, out int errores, ref dueno));
            // The AS_ApplyUpdates call that failed after the drop is expected not to have inserted
            // its row, so caida is still empty.
            Assert.Equal(new object[0], Sql("SELECT * FROM caida"));
            SoltarSesion();
            // After a drop, Progreso is expected to return 0 and a count of 0 instead of throwing.
            Assert.Equal(0, cliente.Progreso(new object[0], out datos, out error));
            Assert.Equal(new object[] { 0 }, (object[])datos);
            SoltarSesion();
            // After a drop, AS_GetRecords is expected to return the empty table as "" without
            // throwing.
            Assert.Equal("", cliente.AS_GetRecords("caida", -1, out int leidos, 0, "", ref parametros, ref dueno));
            SoltarSesion();
            // After a drop, AS_Execute is expected to throw rather than return quietly.
            Assert.Throws<COMException>(() => cliente.AS_Execute("caida", "DELETE FROM caida", ref parametros, ref dueno));
        }

        [Fact]
        public void DisposeCierraElCanal()
        {
            cliente.Dispose();
            // After Dispose, any server call on the client is expected to fail with a
            // COMException.
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }
    }
}
