/*
 * Checks each Kgnmoned operation against the server process that the shared StandIn fixture runs,
 * mostly by sending inputs and comparing the answers the server builds from them and from its
 * session fields. LoggedIn gives most tests a client that already has a session. Other Kgnmoned
 * calls, Generic most of all, read back what earlier calls left in the session. Restart drops
 * every session on the server, which the two dropped-session tests use to show which operations
 * report inactivity and which log in again.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KgnmonedBD.Tests
{
    /// <summary>
    /// Every test class in this collection shares one StandIn, and xUnit runs the tests of one
    /// collection one after another, so a Restart in one test cannot cut into another test's call.
    /// </summary>
    [Collection("stand-in")]
    public class KgnmonedTests
    {
        /// <summary>
        /// Timeouts and dropped sessions reach the caller as a COMException whose message ends with
        /// this text, after an exception type name.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly StandIn standIn;

        public KgnmonedTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void SetAppserverFallsBackToTheSecondAddress()
        {
            using Kgnmoned kgnmoned = new Kgnmoned();
            // FreePort gives a port that was just released and that nothing listens on, so a
            // successful login shows that the client reached standIn.Address instead.
            kgnmoned.Set_Appserver("net.tcp://127.0.0.1:" + StandIn.FreePort() + "/Kgnmoned", standIn.Address);
            Assert.Equal(0, kgnmoned.ProgramLogin(new object[] { "ana" }, out object dataOut, out string error));
        }

        [Fact]
        public void ProgramLoginAnswersWithTheUsersData()
        {
            using Kgnmoned kgnmoned = new Kgnmoned();
            kgnmoned.Set_Appserver(standIn.Address, standIn.Address);
            // The server answers { "welcome " + user, pDataIN.Length }, so two inputs give {
            // "welcome ana", 2 }.
            Assert.Equal(0, kgnmoned.ProgramLogin(new object[] { "ana", "pw" }, out object dataOut, out string error));
            Assert.Equal(new object[] { "welcome ana", 2 }, (object[])dataOut);
            // An empty user name makes the server return 1 with the refusal text in pStError, not
            // a fault.
            Assert.Equal(1, kgnmoned.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Login refused: no user given", error);
        }

        [Fact]
        public void ServerFaultsReachTheCallerAsCOMExceptions()
        {
            using Kgnmoned kgnmoned = new Kgnmoned();
            kgnmoned.Set_Appserver(standIn.Address, standIn.Address);
            // This client never logged in, so the server's Enter throws, and Kgnmoned hands the
            // fault's text on as the COMException message.
            Assert.Equal("Generic: no login in this session", Assert.Throws<COMException>(() => kgnmoned.Generic(new object[] { 1 }, out object dataOut)).Message);
            Assert.Equal("AS_GetProviderNames: no login in this session", Assert.Throws<COMException>(() => kgnmoned.AS_GetProviderNames()).Message);
        }

        [Fact]
        public void GenericSendsDBNullAsOneEmptyString()
        {
            using Kgnmoned kgnmoned = standIn.LoggedIn("ana");
            // Generic returns pDataIN.Length and echoes pDataIN as element 3 of { user, company,
            // exit, pDataIN }.
            Assert.Equal(2, kgnmoned.Generic(new object[] { "a", 7 }, out object dataOut));
            Assert.Equal(new object[] { "a", 7 }, ((object[])dataOut)[3]);
            // DBNull.Value arrives at the server as { "" }, which has a length of 1.
            Assert.Equal(1, kgnmoned.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, ((object[])dataOut)[3]);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServersDate()
        {
            using Kgnmoned kgnmoned = standIn.LoggedIn("ana");
            // The server reads DateTime.Now on the same machine; the two-minute window covers the
            // delay of the call.
            Assert.InRange(kgnmoned.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasRecordsTheExit()
        {
            using Kgnmoned kgnmoned = standIn.LoggedIn("ana");
            kgnmoned.ActualizarSalidas("NOM001");
            // Generic is used only to read the session back: element 2 holds the exit that
            // ActualizarSalidas stored.
            kgnmoned.Generic(DBNull.Value, out object dataOut);
            Assert.Equal("NOM001", ((object[])dataOut)[2]);
        }

        [Fact]
        public void BuscarPathProgramaArregloGivesPathAndKey()
        {
            using Kgnmoned kgnmoned = standIn.LoggedIn("ana");
            kgnmoned.AsignaEmpresa(new object[] { "07" });
            kgnmoned.BuscarPathProgramaArreglo(new object[] { "NOM001" }, "p=1", "A", "ana", out object dataOut);
            // Traced: "programs/" + "NOM001" + ".exe", then "db-" + "07" + "-" + "A" + "-" +
            // "ana", then the parameters unchanged.
            Assert.Equal(new object[] { "programs/NOM001.exe", "db-07-A-ana", "p=1" }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMTPassesTheArray()
        {
            using Kgnmoned kgnmoned = standIn.LoggedIn("ana");
            Assert.Equal(3, kgnmoned.GenerarRMT(new object[] { 1, "b", 2.5 }));
        }

        [Fact]
        public void AsignaEmpresaSetsTheCompany()
        {
            using Kgnmoned kgnmoned = standIn.LoggedIn("ana");
            kgnmoned.AsignaEmpresa(new object[] { "07" });
            kgnmoned.Generic(DBNull.Value, out object dataOut);
            // Element 1 of Generic's answer is the session's company.
            Assert.Equal("07", ((object[])dataOut)[1]);
        }

        [Fact]
        public void EjecutarSQLRunsTheStatement()
        {
            using Kgnmoned kgnmoned = standIn.LoggedIn("ana");
            Assert.Equal(0, kgnmoned.EjecutarSQL(new object[] { "SELECT 1" }, out object dataOut, out string error));
            // No AsignaEmpresa ran in this session, so the company is still its initial empty
            // string and the text ends in "in ".
            Assert.Equal(new object[] { "SELECT 1 by ana in " }, (object[])dataOut);
            // A statement that outlasts the client's timeout may have run: it is reported, not run again.
            Assert.Equal("System.TimeoutException  " + Inactivity, Assert.Throws<COMException>(() => kgnmoned.EjecutarSQL(new object[] { "WAITFOR DELAY 00:01:10" }, out dataOut, out error)).Message);
        }

        [Fact]
        public void AfterADroppedSessionGenericReportsInactivityAndEjecutarSQLLogsInAgain()
        {
            using Kgnmoned kgnmoned = standIn.LoggedIn("luis");
            // The new process keeps the same address but holds no session, so this client's login
            // is gone on the server.
            standIn.Restart();
            COMException generic = Assert.Throws<COMException>(() => kgnmoned.Generic(DBNull.Value, out object genericOut));
            Assert.StartsWith("System.ServiceModel.", generic.Message);
            // Only the start and end of the message are pinned, because the exact
            // System.ServiceModel exception type in between is not fixed.
            Assert.EndsWith("Exception" + Inactivity, generic.Message);
            // Unlike Generic, EjecutarSQL succeeds, and "by luis" shows that Kgnmoned logged in
            // again as luis in a new session, whose company is empty.
            Assert.Equal(0, kgnmoned.EjecutarSQL(new object[] { "SELECT 2" }, out object dataOut, out string error));
            Assert.Equal(new object[] { "SELECT 2 by luis in " }, (object[])dataOut);
        }

        [Fact]
        public void AfterADroppedSessionASGetRecordsLogsInAgain()
        {
            using Kgnmoned kgnmoned = standIn.LoggedIn("luis");
            standIn.Restart();
            object parameters = DBNull.Value, ownerData = null;
            kgnmoned.AS_GetRecords("p", 5, out int recsOut, 0, "SELECT 3", ref parameters, ref ownerData);
            // The server sets OwnerData to ProviderName + " " + user, so "p luis" shows that the
            // repeated login used the same user.
            Assert.Equal("p luis", ownerData);
        }

        [Fact]
        public void ASApplyUpdatesTurnsNullIntoDBNull()
        {
            using Kgnmoned kgnmoned = standIn.LoggedIn("ana");
            object ownerData = null;
            Assert.Equal(new object[] { "row" }, kgnmoned.AS_ApplyUpdates("p", new object[] { "row" }, 5, out int errorCount, ref ownerData));
            // ErrorCount is Math.Min(rows.Length, MaxErrors) = Math.Min(1, 5) = 1.
            Assert.Equal(1, errorCount);
            Assert.Equal("p ana", ownerData);
            // A null delta comes back as the DBNull.Value instance itself, not as null.
            Assert.Same(DBNull.Value, kgnmoned.AS_ApplyUpdates("p", null, 5, out errorCount, ref ownerData));
            // A delta that outlasts the client's timeout may have been applied: it is reported, not applied again.
            Assert.Equal("System.TimeoutException" + Inactivity, Assert.Throws<COMException>(() => kgnmoned.AS_ApplyUpdates("p", "WAITFOR DELAY 00:01:10", 5, out errorCount, ref ownerData)).Message);
        }

        [Fact]
        public void ASGetRecordsWrapsASingleValueAndGivesBackAnEmptyParams()
        {
            using Kgnmoned kgnmoned = standIn.LoggedIn("ana");
            object parameters = 42, ownerData = null;
            object data = kgnmoned.AS_GetRecords("p", 5, out int recsOut, 1, null, ref parameters, ref ownerData);
            // Traced: the single value 42 reaches the server wrapped as { 42 }, and the null
            // CommandText arrives as "".
            Assert.Equal(new object[] { "", 5, 1, new object[] { 42 } }, (object[])data);
            // RecsOut is the length of the wrapped Params, here 1.
            Assert.Equal(1, recsOut);
            // On return, the ref parameters is an empty string, not the array the server received.
            Assert.Equal("", parameters);
        }

        [Fact]
        public void ASDataRequestPassesTheData()
        {
            using Kgnmoned kgnmoned = standIn.LoggedIn("ana");
            // The server joins the array with commas after the provider name and a colon.
            Assert.Equal("p:a,b", kgnmoned.AS_DataRequest("p", new object[] { "a", "b" }));
        }

        [Fact]
        public void ASGetProviderNamesGivesTheSessionsProviders()
        {
            using Kgnmoned kgnmoned = standIn.LoggedIn("ana");
            kgnmoned.AsignaEmpresa(new object[] { "07" });
            Assert.Equal("providers of ana in 07", kgnmoned.AS_GetProviderNames());
        }

        [Fact]
        public void ASGetParamsPassesOwnerData()
        {
            using Kgnmoned kgnmoned = standIn.LoggedIn("ana");
            object ownerData = "mine";
            // The result carries the caller's ownerData, and the server then replaces ownerData
            // with the session's user.
            Assert.Equal(new object[] { "p", "mine" }, kgnmoned.AS_GetParams("p", ref ownerData));
            Assert.Equal("ana", ownerData);
        }

        [Fact]
        public void ASRowRequestPassesTheRow()
        {
            using Kgnmoned kgnmoned = standIn.LoggedIn("ana");
            object ownerData = null;
            Assert.Equal(new object[] { "p", new object[] { 1, 2 }, 3 }, kgnmoned.AS_RowRequest("p", new object[] { 1, 2 }, 3, ref ownerData));
        }

        [Fact]
        public void ASExecuteRunsTheCommand()
        {
            using Kgnmoned kgnmoned = standIn.LoggedIn("ana");
            object parameters = null, ownerData = null;
            kgnmoned.AS_Execute("p", "DELETE x", ref parameters, ref ownerData);
            // The server replaces Params with CommandText + " by " + user and OwnerData with the
            // provider name.
            Assert.Equal("DELETE x by ana", parameters);
            Assert.Equal("p", ownerData);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            // The client is not in a using statement, because the test disposes it and then has to
            // call it again.
            Kgnmoned kgnmoned = standIn.LoggedIn("ana");
            kgnmoned.Dispose();
            // After Dispose, a call fails with a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => kgnmoned.GenerarRMT(new object[] { 1 })).Message);
        }
    }
}
