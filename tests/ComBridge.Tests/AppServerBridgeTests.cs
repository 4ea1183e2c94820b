/*
 * These xUnit tests start the stub server once per test class on a free loopback port. Because
 * xUnit builds a new test class instance for each test, every test gets its own bridge, already
 * logged in as "ana". The tests call the bridge through IAppServer and through its own Kactus
 * methods, and check the values that come back: longs for INTEGER, doubles for DOUBLE, "" where
 * DBNull was sent, and DBNull where nothing was returned. They also check that failures surface as
 * COMException. All tests share one in-memory database, so rows inserted by one test stay visible
 * to the others; that is why each test uses its own keys (10, 11, 20).
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using ComBridge;
using Midas;
using Xunit;

namespace ComBridge.Tests
{
    public class ServerFixture : IDisposable
    {
        public readonly int Port;
        /// <summary>
        /// Host is not readonly because Failures_ReachTheCaller_AsCOMException replaces it. Dispose
        /// closes whichever host is current.
        /// </summary>
        public ServiceHost Host;

        public ServerFixture()
        {
            // Port 0 asks the system for a free port. The listener is stopped straight away so
            // that the stub can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Host = AppServerStub.AppServer.Open(Port);
        }

        public void Dispose()
        {
            Host.Close();
        }
    }

    public class AppServerBridgeTests : IClassFixture<ServerFixture>, IDisposable
    {
        private readonly ServerFixture server;
        private readonly AppServerBridge bridge = new AppServerBridge();
        private object dataOut, ownerData;
        private string error;

        public AppServerBridgeTests(ServerFixture server)
        {
            this.server = server;
            bridge.Set_Appserver("localhost", server.Port.ToString());
            // Logging in here means every test starts with a session. dataOut keeps this login's
            // output for the first test to check.
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "secreta" }, out dataOut, out error));
        }

        public void Dispose()
        {
            bridge.Dispose();
        }

        /// <summary>
        /// Casting to IAppServer routes calls through the MIDAS signatures, which take object
        /// Params and object Data.
        /// </summary>
        private IAppServer Midas
        {
            get { return bridge; }
        }

        [Fact]
        public void ProgramLogin_ReturnsDataOut_AndRejectsAnEmptyUser()
        {
            Assert.Equal(new object[] { "ana" }, dataOut);
            using (var other = new AppServerBridge())
            {
                other.Set_Appserver("localhost", server.Port.ToString());
                // A second bridge is used so the fixture session stays logged in. An empty user
                // gives a nonzero result and a non-empty error.
                Assert.NotEqual(0, other.ProgramLogin(new object[] { "", "x" }, out dataOut, out error));
                Assert.NotEmpty(error);
            }
        }

        [Fact]
        public void AS_GetProviderNames_NamesTheTable()
        {
            Assert.Contains("EMPLEADOS", (string)Midas.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetRecords_LimitsRows_BindsParams_AndTakesDBNullParams()
        {
            int recsOut;
            object sqlParams = DBNull.Value;
            // Count 2 caps the three seeded rows at two. CODIGO comes back as long and SALARIO as
            // double. The DBNull params come back as "".
            var rows = (object[])Midas.AS_GetRecords("EMPLEADOS", 2, out recsOut, 0, null, ref sqlParams, ref ownerData);
            Assert.Equal(2, recsOut);
            Assert.Equal(new object[] { 1L, "Ana Gomez", 3200.5 }, rows[0]);
            Assert.Equal("", sqlParams);

            sqlParams = new object[] { 3 };
            // The ? placeholder is bound by position from sqlParams, so 3 selects Marta Ruiz.
            rows = (object[])Midas.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, "SELECT NOMBRE FROM EMPLEADOS WHERE CODIGO = ?", ref sqlParams, ref ownerData);
            Assert.Equal(1, recsOut);
            Assert.Equal(new object[] { "Marta Ruiz" }, rows[0]);
        }

        [Fact]
        public void AS_ApplyUpdates_InsertsRows_AndCountsABadOne()
        {
            int errorCount;
            object delta = new object[] { new object[] { 10, "Nuevo", 1000 } };
            // An update with no errors comes back as DBNull.Value.
            Assert.Equal(DBNull.Value, Midas.AS_ApplyUpdates("EMPLEADOS", delta, -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            // The int 1000 comes back as 1000.0 because SALARIO is declared DOUBLE.
            Assert.Equal(new object[] { 10L, "Nuevo", 1000.0 }, Midas.AS_RowRequest("EMPLEADOS", 10, 0, ref ownerData));

            // "x" cannot go into the INTEGER PRIMARY KEY. With MaxErrors -1, the loop goes on, so
            // row 11 is still stored and exactly one message is returned.
            delta = new object[] { new object[] { "x", "Malo", 1 }, new object[] { 11, "Bueno", 1 } };
            var errors = (object[])Midas.AS_ApplyUpdates("EMPLEADOS", delta, -1, out errorCount, ref ownerData);
            Assert.Equal(1, errorCount);
            Assert.Single(errors);
            Assert.NotNull(Midas.AS_RowRequest("EMPLEADOS", 11, 0, ref ownerData));
        }

        [Fact]
        public void AS_RowRequest_GetParams_Execute_AndDataRequest()
        {
            Assert.Equal(new object[] { 2L, "Luis Perez", 2800.0 }, Midas.AS_RowRequest("EMPLEADOS", 2, 0, ref ownerData));
            Assert.Equal(new object[] { "CODIGO", "NOMBRE", "SALARIO" }, Midas.AS_GetParams("EMPLEADOS", ref ownerData));
            object sqlParams = new object[] { 20, "Temporal" };
            Midas.AS_Execute("EMPLEADOS", "INSERT INTO EMPLEADOS (CODIGO, NOMBRE) VALUES (?, ?)", ref sqlParams, ref ownerData);
            // AS_Execute hands back the number of affected rows, here 1, through ownerData.
            Assert.Equal(1, ownerData);
            Assert.Equal(new object[] { 7 }, Midas.AS_DataRequest("EMPLEADOS", new object[] { 7 }));
            // DBNull sent as Data comes back as the one-element array {""}.
            Assert.Equal(new object[] { "" }, Midas.AS_DataRequest("EMPLEADOS", DBNull.Value));
        }

        [Fact]
        public void KactusOperations_AnswerThroughTheBridge()
        {
            // Generic turns DBNull into {""}, so it reports a length of 1.
            Assert.Equal(1, bridge.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
            // The one-minute margin allows for clock skew and call time.
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            bridge.AsignaEmpresa(new object[] { "EMP01" });
            bridge.BuscarPathProgramaArreglo(new object[] { "NOMINA" }, "", "A", "ana", out dataOut);
            // The company set by AsignaEmpresa is kept in the session and returned together with
            // the stub's ":memory:" data source.
            Assert.Equal(new object[] { "NOMINA", "EMP01", ":memory:", "A", "ana" }, dataOut);

            bridge.ActualizarSalidas("NOMINA");
            // Array elements after the SQL text are bound as its parameters.
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT PROGRAMA FROM SALIDAS WHERE PROGRAMA = ?", "NOMINA" }, out dataOut, out error));
            Assert.Single((object[])dataOut);
            Assert.Equal(2, bridge.GenerarRMT(new object[] { "a", "b" }));
            // Bad SQL is reported through the nonzero result and the error text, not through an
            // exception.
            Assert.NotEqual(0, bridge.EjecutarSQL(new object[] { "SELECT FROM" }, out dataOut, out error));
            Assert.Contains("syntax error", error);

            // 1 + 2.5 = 3.5.
            Assert.Equal(0, bridge.CalBase(new object[] { 1, 2.5 }, out dataOut, out error));
            Assert.Equal(new object[] { 3.5 }, dataOut);
        }

        [Fact]
        public void Failures_ReachTheCaller_AsCOMException()
        {
            object sqlParams = DBNull.Value;
            int recsOut;
            // An unknown table raises a COMException that carries the SQLite message.
            var fault = Assert.Throws<COMException>(() => Midas.AS_GetRecords("NO_EXISTE", -1, out recsOut, 0, null, ref sqlParams, ref ownerData));
            Assert.Contains("no such table", fault.Message);

            // Restarting the host drops the bridge's session, so its next call fails with a
            // COMException.
            server.Host.Close();
            server.Host = AppServerStub.AppServer.Open(server.Port);
            var lost = Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
            Assert.Contains("El tiempo de inactividad ha sido superado", lost.Message);

            // Calls made after Dispose throw COMException. The class Dispose then calls
            // bridge.Dispose a second time.
            bridge.Dispose();
            Assert.Throws<COMException>(() => Midas.AS_GetProviderNames());
        }
    }
}
