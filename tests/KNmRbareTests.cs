/*
 * Tests KNmRbare end to end over net.tcp against ProgramService, with one client and one host per
 * test because xUnit builds a new instance of this class for each test. The constructor picks a
 * free port, opens the host on it, points KNmRbare at it and logs in as "ana". Dispose closes the
 * client channel before the host. RestartServer drops the session to drive KNmRbare's reconnect
 * paths, and SlowService with a shortened operation timeout drives its timeout paths.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmRbareBD.ServiceReference;
using KNmRbareWCF;
using Xunit;

namespace KNmRbareBD.Tests
{
    // Calls KNmRbare as the COM client does, against the stand-in application server hosted here on a free loopback port.
    public class KNmRbareTests : IDisposable
    {
        private readonly string port;
        private ServiceHost host;
        private readonly KNmRbare server = new KNmRbare();
        private readonly int loginResult;
        private readonly object loginOut;

        public KNmRbareTests()
        {
            // Port 0 lets the system choose a free loopback port. The listener is stopped at once
            // so that the host can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            host = ProgramService.Open(port);
            server.Set_Appserver("localhost", port);
            string error;
            loginResult = server.ProgramLogin(new object[] { "ana", "clave" }, out loginOut, out error);
        }

        public void Dispose()
        {
            server.Dispose();
            host.Close();
        }

        /// <summary>
        /// Closing the host ends the session, so the client's next call fails with a communication
        /// error or a timeout. The new host starts sessions with no user or company, while
        /// ProgramService's static Providers dictionary keeps what was written before.
        /// </summary>
        private void RestartServer()
        {
            host.Close();
            host = ProgramService.Open(port);
        }

        [Fact]
        public void ProgramLoginGivesTheUserBackOrTheServersTextForAnEmptyUser()
        {
            // ProgramService answers a login with an array holding just the user.
            Assert.Equal(0, loginResult);
            Assert.Equal(new object[] { "ana" }, loginOut);

            object dataOut;
            string error;
            Assert.Equal(1, server.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.Equal("Falta el usuario", error);
        }

        [Fact]
        public void AsignaEmpresaShowsInGeneric()
        {
            server.AsignaEmpresa(new object[] { "empresa 1" });
            object dataOut;
            Assert.Equal(0, server.Generic(new object[] { "consulta" }, out dataOut));
            // ProgramService's Answer puts the session's user and company in front of what was
            // sent.
            Assert.Equal(new object[] { "ana", "empresa 1", "consulta" }, dataOut);
        }

        [Fact]
        public void GenericSendsDBNullAsOneEmptyString()
        {
            object dataOut;
            server.Generic(DBNull.Value, out dataOut);
            // DBNull went out as {""}. The company is null because this session never called
            // AsignaEmpresa.
            Assert.Equal(new object[] { "ana", null, "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServersDate()
        {
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasReachesTheServer()
        {
            // ActualizarSalidas returns nothing, so the test captures ProgramService's console
            // output, which is printed in this process. The console is restored even if the call
            // throws.
            TextWriter console = Console.Out;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                server.ActualizarSalidas("NM0101");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("ActualizarSalidas(NM0101)", printed.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArregloAndGenerarRMTAnswerFromWhatWasSent()
        {
            object dataOut;
            server.BuscarPathProgramaArreglo(new object[] { "NM0101", 2 }, "", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "ana", null, "NM0101", 2 }, dataOut);
            // ProgramService's GenerarRMT returns the length of the array it receives.
            Assert.Equal(3, server.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQLGivesItsAnswerAndAnEmptyError()
        {
            object dataOut;
            string error;
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana", null, "SELECT 1" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void ProviderDataIsRead()
        {
            object ownerData = "dueno";
            object parameters = DBNull.Value;
            int recsOut;
            // "vacio" is never written, so the read returns null with RecsOut 0. The null
            // CommandText and DBNull Params were sent as "" and {""}, and Params comes back as "".
            Assert.Null(server.AS_GetRecords("vacio", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(0, recsOut);
            Assert.Equal("", parameters);
            Assert.Equal("dueno", server.AS_GetParams("empleados", ref ownerData));
            // The DBNull was sent as {""}, and ProgramService returns its first element.
            Assert.Equal("", server.AS_DataRequest("empleados", DBNull.Value));
            Assert.Equal("fila", server.AS_RowRequest("empleados", "fila", 1, ref ownerData));
        }

        [Fact]
        public void ProviderDataIsWrittenAndReadBack()
        {
            object ownerData = null;
            object parameters = DBNull.Value;
            int errorCount, recsOut;
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("cargos", new byte[] { 1, 2, 3 }, -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Equal(new byte[] { 1, 2, 3 }, server.AS_GetRecords("cargos", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);
            Assert.Contains("cargos", ((string)server.AS_GetProviderNames()).Split(','));

            // AS_Execute returns Params by ref, so the command text that ProgramService writes
            // into it comes back, unlike AS_GetRecords, which returns "".
            parameters = null;
            server.AS_Execute("cargos", "DELETE", ref parameters, ref ownerData);
            Assert.Equal("DELETE", parameters);
        }

        [Fact]
        public void CallsReconnectAndLogInAgainAfterTheSessionDrops()
        {
            object ownerData = null;
            object parameters = DBNull.Value;
            int errorCount, recsOut;
            // Written before the restart, so the bytes are kept in the static Providers
            // dictionary.
            server.AS_ApplyUpdates("sedes", new byte[] { 4, 5 }, -1, out errorCount, ref ownerData);

            RestartServer();
            object dataOut;
            string error;
            // Mono reports the dropped session as a timeout: the statement is not sent again, the session is renewed.
            Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            // The failed call's InicializaServer built a new channel and logged in again as "ana",
            // so this call runs on the new session and the user appears in the answer again.
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana", null, "SELECT 1" }, dataOut);

            RestartServer();
            // AS_GetRecords reads again after either a communication error or a timeout, so this
            // call succeeds on the first try after the restart.
            Assert.Equal(new byte[] { 4, 5 }, server.AS_GetRecords("sedes", -1, out recsOut, 0, "", ref parameters, ref ownerData));
        }

        [Fact]
        public void StatementsAndUpdatesThatTimeOutAreNotSentAgain()
        {
            host.Close();
            host = new ServiceHost(typeof(SlowService));
            host.AddServiceEndpoint(typeof(IProgramService), new NetTcpBinding(SecurityMode.Transport), "net.tcp://localhost:" + port + "/");
            host.Open();
            object dataOut, ownerData = null;
            string error;
            int errorCount;
            // Gives the client a new channel to the SlowService host, because the old channel's
            // session ended with the closed host.
            server.Set_Appserver("localhost", port);
            ShortenTimeout();
            Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "INSERT" }, out dataOut, out error));
            // The timeout path of EjecutarSQL ran InicializaServer, which installed a new channel
            // with the default timeout, so the timeout must be shortened again. A 0.5 second
            // timeout against SlowService's 1 second sleep forces the timeout.
            ShortenTimeout();
            Assert.Throws<COMException>(() => server.AS_ApplyUpdates("cargos", new byte[] { 1 }, -1, out errorCount, ref ownerData));
            // A count of 2 means each operation reached the server exactly once and neither was
            // resent.
            Assert.Equal(2, SlowService.Calls);
        }

        private void ShortenTimeout()
        {
            // Reads the private field com by name, so renaming that field breaks this helper.
            object channel = typeof(KNmRbare).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            ((IContextChannel)channel).OperationTimeout = TimeSpan.FromSeconds(0.5);
        }

        [Fact]
        public void ReconnectWithARefusedLoginRaisesTheServersText()
        {
            object dataOut;
            string error;
            // The refused login still replaces the saved login data.
            server.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error);
            RestartServer();
            // Both failure paths of EjecutarSQL call InicializaServer first. Its replay of the
            // empty user returns 1, so the COMException carries the server's text.
            COMException refused = Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal("Falta el usuario", refused.Message);
        }

        [Fact]
        public void CallsAfterDisposeRaiseCOMException()
        {
            // Generic has no reconnect path, so the failure on the closed channel reaches the
            // caller as COMException.
            server.Dispose();
            object dataOut;
            Assert.Throws<COMException>(() => server.Generic(new object[] { "x" }, out dataOut));
        }

        [Fact]
        public void ServerFailuresReachTheCallerAsCOMException()
        {
            object dataOut;
            string error;
            // ProgramService reads pDataIN[0] from an empty array and fails. The client receives
            // that failure as a fault, and ProgramLogin raises it as COMException.
            Assert.Throws<COMException>(() => server.ProgramLogin(new object[0], out dataOut, out error));
        }
    }

    // Runs EjecutarSQL and AS_ApplyUpdates, then answers only after the client has stopped waiting.
    public class SlowService : ProgramService, IProgramService
    {
        /// <summary>
        /// Static so that the test can read it after WCF has created its own service instances. It
        /// is incremented with Interlocked because calls may run on different threads.
        /// </summary>
        public static int Calls;

        /// <summary>
        /// Reimplements only these two interface methods. WCF dispatches through the interface, so
        /// these run in place of ProgramService's versions, and every other operation stays
        /// ProgramService's.
        /// </summary>
        int IProgramService.EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Interlocked.Increment(ref Calls);
            // Sleeps longer than the 0.5 second client timeout, then still does the work, so the
            // server sees the call even though the client has stopped waiting.
            Thread.Sleep(1000);
            return EjecutarSQL(pDataIN, out pDataOUT, out pStError);
        }

        object IProgramService.AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Interlocked.Increment(ref Calls);
            Thread.Sleep(1000);
            return AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
        }
    }
}
