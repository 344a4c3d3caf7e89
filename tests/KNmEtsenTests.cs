namespace KNmEtsenBD.Tests
{
    using System;
    using System.Runtime.InteropServices;
    using Xunit;

    /// <summary>
    /// Each test goes through KNmEtsen as a desktop client calls it, against the stand-in app
    /// server, with COM-style values: object[] arrays, DBNull for empty, boxed scalars.
    /// </summary>
    public class KNmEtsenTests : IClassFixture<AppServerFixture>
    {
        /// <summary>
        /// The tests expect this text after an exception type name in COMException messages.
        /// AS_ApplyUpdates joins the two directly; the other calls put two spaces between them.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        readonly AppServerFixture server;

        public KNmEtsenTests(AppServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// The login result is ignored, so an empty password leaves a client that was refused,
        /// which the dropped-session test needs.
        /// </summary>
        KNmEtsen Connect(string user = "ana", string password = "secreto")
        {
            KNmEtsen client = new KNmEtsen();
            client.Set_Appserver("localhost", server.Port);
            client.ProgramLogin(new object[] { user, password }, out _, out _);
            return client;
        }

        [Fact]
        public void ProgramLoginAnswersWithTheUserOrTheErrorText()
        {
            KNmEtsen client = new KNmEtsen();
            client.Set_Appserver("localhost", server.Port);

            // The refusal leaves the client able to log in again on the same session, and the stub
            // then answers {user}.
            Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out _, out string error));
            Assert.Contains("password is empty", error);
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out object dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
        }

        [Fact]
        public void AppliedRowsComeBackFromGetRecords()
        {
            using KNmEtsen client = Connect();
            object ownerData = null;
            object parameters = DBNull.Value;

            // The stub returns null here, and the test expects the client to pass that back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("Applied", new object[] { 1, "Ana" }, 0, out int errorCount, ref ownerData));
            object records = client.AS_GetRecords("Applied", -1, out int recsOut, 0, null, ref parameters, ref ownerData);

            Assert.Equal(new object[] { new object[] { 1, "Ana" } }, records);
            Assert.Equal(1, recsOut);
            // Going by the server's log in the normalisation test, the DBNull sent in reaches the
            // stub as {""}, and the test expects the client to give back "".
            Assert.Equal("", parameters);

            // The server applies a delta that is still waiting there after the client's timeout,
            // so it is not sent again.
            server.WhilePaused(() => Assert.Equal("System.TimeoutException" + Inactivity, Assert.Throws<COMException>(() => client.AS_ApplyUpdates("Late", new object[] { 2, "Eva" }, 0, out _, ref ownerData)).Message));
        }

        [Fact]
        public void DataProviderCallsReachTheProvider()
        {
            using KNmEtsen client = Connect();
            object ownerData = "owner";
            client.AS_ApplyUpdates("Provider", new object[] { 7, "Luis" }, 0, out _, ref ownerData);

            // Contains rather than Equal, because other tests' providers in the same server
            // process may also hold rows.
            Assert.Contains("Provider", ((string)client.AS_GetProviderNames()).Split(','));
            // The count is 1 from the single delta applied above.
            Assert.Equal(new object[] { "Provider", 1 }, client.AS_GetParams("Provider", ref ownerData));
            // The stub matches the first value of a stored row, so 7 finds {7, "Luis"}.
            Assert.Equal(new object[] { 7, "Luis" }, client.AS_RowRequest("Provider", 7, 0, ref ownerData));
            // The stub appends the row count to the data sent: {"x"} plus 1.
            Assert.Equal(new object[] { "x", 1 }, client.AS_DataRequest("Provider", new object[] { "x" }));
            object parameters = null;
            // Params goes in as null and comes back from the stub as {CommandText, row count}.
            client.AS_Execute("Provider", "borrar", ref parameters, ref ownerData);
            Assert.Equal(new object[] { "borrar", 1 }, parameters);
        }

        [Fact]
        public void ProgramCallsAnswerFromTheirInput()
        {
            using KNmEtsen client = Connect();

            Assert.Equal(2, client.Generic(new object[] { "a", 3 }, out object dataOut));
            Assert.Equal(new object[] { "a", 3 }, dataOut);
            // The server runs on the same machine, so a one-minute window is enough to allow for
            // transport time.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            client.BuscarPathProgramaArreglo(new object[] { "NM001" }, "", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "A/ana/NM001" }, dataOut);
            Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
            client.ActualizarSalidas("NM002");
            client.AsignaEmpresa(new object[] { "EMP9" });
            // These two calls return nothing, so the server's log is checked instead. Logged polls
            // because the log is filled by a background thread.
            Assert.True(server.Logged("ActualizarSalidas(pStCodProg=\"NM002\")"));
            Assert.True(server.Logged("AsignaEmpresa(pDataIN={\"EMP9\"})"));
        }

        [Fact]
        public void EjecutarSqlRunsAStatementAndRefusesAnEmptyOne()
        {
            using KNmEtsen client = Connect();

            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 1" }, out object dataOut, out _));
            // The stub answers with the session's user, which is "ana" from Connect.
            Assert.Equal(new object[] { "ana", "SELECT 1" }, dataOut);
            Assert.Equal(1, client.EjecutarSQL(new object[] { "" }, out _, out string error));
            Assert.Contains("statement is empty", error);

            // The server runs a statement that is still waiting there after the client's timeout,
            // so it is not sent again.
            server.WhilePaused(() => Assert.Equal("System.TimeoutException  " + Inactivity, Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "UPDATE nomina SET pagada = 1" }, out _, out _)).Message));
        }

        [Fact]
        public void DisposeClosesTheChannelAndSkipsAMissingOne()
        {
            KNmEtsen client = Connect();
            client.Dispose();

            Assert.StartsWith("System.ObjectDisposedException", Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
            // A client that never called Set_Appserver is expected to dispose without throwing.
            new KNmEtsen().Dispose();
        }

        [Fact]
        public void EmptyAndScalarInputsAreSentAsArrays()
        {
            using KNmEtsen client = Connect();
            object ownerData = null;
            object empty = DBNull.Value;
            object scalar = 5;

            // Both calls log the Params they reach the stub with: DBNull as {""} and the scalar 5
            // as {5}.
            client.AS_GetRecords("Normalised", -1, out _, 0, "empty", ref empty, ref ownerData);
            client.AS_GetRecords("Normalised", -1, out _, 0, "scalar", ref scalar, ref ownerData);
            Assert.True(server.Logged("CommandText=\"empty\", Params={\"\"}"));
            Assert.True(server.Logged("CommandText=\"scalar\", Params={5}"));
            client.Generic(DBNull.Value, out object dataOut);
            Assert.Equal(new object[] { "" }, dataOut);
            // AS_GetRecords stores nothing, so "Normalised" has 0 rows, and the reply is {"", 0}.
            Assert.Equal(new object[] { "", 0 }, client.AS_DataRequest("Normalised", DBNull.Value));
        }

        [Fact]
        public void ServerFaultReachesTheCallerWithoutReconnect()
        {
            KNmEtsen client = new KNmEtsen();
            client.Set_Appserver("localhost", server.Port);

            // Without a login the stub replies with a fault, and the test expects its text inside
            // the COMException.
            Assert.Contains("has not logged in", Assert.Throws<COMException>(() => client.AS_GetProviderNames()).Message);
        }

        [Fact]
        public void DroppedSessionReconnectsWhereTheCallDoes()
        {
            KNmEtsen reconnecting = Connect("ana");
            KNmEtsen notReconnecting = Connect("luis");
            KNmEtsen refused = Connect("eva", "");

            // Killing the process drops all three sessions and also empties the static provider
            // rows.
            server.Restart();

            Assert.IsType<string>(reconnecting.AS_GetProviderNames());
            server.Restart();
            // The restart before this call drops the session that the previous call opened. The
            // reply carries "ana", which shows that the new session logged in as that user.
            Assert.Equal(0, reconnecting.EjecutarSQL(new object[] { "SELECT 2" }, out object dataOut, out _));
            Assert.Equal(new object[] { "ana", "SELECT 2" }, dataOut);
            string message = Assert.Throws<COMException>(() => notReconnecting.BuscarFechaServidor()).Message;
            Assert.Matches(@"^System\.ServiceModel\.\w+Exception  " + Inactivity + "$", message);
            // The refused client's reconnect is expected to fail with the stub's password error
            // rather than with the inactivity text.
            Assert.Contains("password is empty", Assert.Throws<COMException>(() => refused.AS_GetProviderNames()).Message);
        }
    }
}
