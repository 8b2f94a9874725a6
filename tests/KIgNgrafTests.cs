using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KIgNgrafBD.Tests
{
    /// <summary>
    /// Each job of KIgNgraf, called as a COM caller does, against the stand-in application server.
    /// </summary>
    public class KIgNgrafTests : IClassFixture<AppServerFixture>
    {
        /// <summary>
        /// This is the shared fixture, so Restart stops the server under every open KIgNgraf, not
        /// just the caller's.
        /// </summary>
        private readonly AppServerFixture server;
        /// <summary>
        /// Passed by ref to every provider call; no test reads it back.
        /// </summary>
        private object ownerData;

        public KIgNgrafTests(AppServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// The client is not logged in, so every server call except ProgramLogin fails the session
        /// check (see CallBeforeLogin_ThrowsTheServerFaultText).
        /// </summary>
        private KIgNgraf Connect()
        {
            var kactus = new KIgNgraf();
            kactus.Set_Appserver("localhost", server.Port);
            return kactus;
        }

        /// <summary>
        /// ADMIN/admin is the login that ProgramLogin_GivesTheUserOrTheError shows to succeed.
        /// </summary>
        private KIgNgraf Login(string user = "ADMIN", string password = "admin")
        {
            var kactus = Connect();
            Assert.Equal(0, kactus.ProgramLogin(new object[] { user, password }, out _, out _));
            return kactus;
        }

        /// <summary>
        /// The first element is the SQL and the rest fill its ? marks in order. The server joins
        /// each row's values with tabs, so each returned element is one row; the error text is
        /// dropped once success is asserted.
        /// </summary>
        private static object[] Rows(KIgNgraf kactus, params object[] sqlAndValues)
        {
            Assert.Equal(0, kactus.EjecutarSQL(sqlAndValues, out object rows, out string error));
            return (object[])rows;
        }

        [Fact]
        public void ProgramLogin_GivesTheUserOrTheError()
        {
            using var kactus = Connect();
            // No USUARIOS row matches, so the server returns 1 with its message.
            Assert.NotEqual(0, kactus.ProgramLogin(new object[] { "ADMIN", "wrong" }, out _, out string error));
            Assert.Equal("Usuario o clave no válidos", error);

            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ADMIN", "admin" }, out object user, out error));
            // The output is the queried row itself: COD_USUA, then NOMBRE.
            Assert.Equal(new object[] { "ADMIN", "Administrador" }, (object[])user);
        }

        [Fact]
        public void BuscarFechaServidor_IsNow()
        {
            using var kactus = Login();
            // The server returns its DateTime.Now; the two-minute window absorbs the call's delay.
            Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Generic_GivesUserCompanyAndInput()
        {
            using var kactus = Login();
            // The company is kept by the server's per-session instance, not in the database.
            kactus.AsignaEmpresa(new object[] { "EMPRESA1" });

            // The server returns the input length (2) and outputs user, company, then the input
            // values.
            Assert.Equal(2, kactus.Generic(new object[] { "a", 5 }, out object output));
            Assert.Equal(new object[] { "ADMIN", "EMPRESA1", "a", 5 }, (object[])output);

            // DBNull is expected to reach the server as one empty string: length 1, and the output
            // ends in "".
            Assert.Equal(1, kactus.Generic(DBNull.Value, out output));
            Assert.Equal(new object[] { "ADMIN", "EMPRESA1", "" }, (object[])output);
        }

        [Fact]
        public void EjecutarSQL_GivesRowsOrTheSqlError()
        {
            using var kactus = Login();
            Assert.Equal(new object[] { "ADMIN\tAdministrador" }, Rows(kactus, "SELECT COD_USUA, NOMBRE FROM USUARIOS WHERE COD_USUA = ?", "ADMIN"));

            // SQLite rejects "SELEC", and the server turns the SqliteException into code 1, no
            // rows and the exception's message.
            Assert.Equal(1, kactus.EjecutarSQL(new object[] { "SELEC 1" }, out object rows, out string error));
            Assert.Empty((object[])rows);
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void Programs_CountExitsAndGivePaths()
        {
            using var kactus = Login();
            const string salidas = "SELECT SALIDAS FROM PROGRAMAS WHERE COD_PROG = ?";
            // SALIDAS arrives as text because rows travel as strings. Reading it first keeps the
            // check valid on a shared database.
            int before = int.Parse((string)Rows(kactus, salidas, "REPORTES")[0]);
            kactus.ActualizarSalidas("REPORTES");
            Assert.Equal((before + 1).ToString(), Rows(kactus, salidas, "REPORTES")[0]);

            kactus.BuscarPathProgramaArreglo(new object[] { "NOMINA", "NONE" }, "", "U", "ADMIN", out object paths);
            Assert.Equal(new object[] { @"C:\Kactus\Nomina.exe", "" }, (object[])paths);
        }

        [Fact]
        public void GenerarRMT_StoresEachCallUnderANewId()
        {
            using var kactus = Login();
            // Each insert returns its new ID through RETURNING. The second call is stored as
            // "rmt\t2", its values joined by a tab.
            int first = kactus.GenerarRMT(new object[] { "rmt", 1 });
            int second = kactus.GenerarRMT(new object[] { "rmt", 2 });
            Assert.NotEqual(first, second);
            Assert.Equal(new object[] { "rmt\t2" }, Rows(kactus, "SELECT DATOS FROM RMT WHERE ID = ?", second));
        }

        [Fact]
        public void Providers_AreTheTablesAndTheirColumns()
        {
            using var kactus = Login();
            // Providers are the sqlite_master table names sorted by name.
            Assert.Equal("PROGRAMAS\nRMT\nUSUARIOS", kactus.AS_GetProviderNames());
            Assert.Equal("COD_USUA\tCLAVE\tNOMBRE", kactus.AS_GetParams("USUARIOS", ref ownerData));
        }

        [Fact]
        public void AS_ApplyUpdates_WritesRowsAndReturnsTheFailedOnes()
        {
            using var kactus = Login();
            // Each row is split on tabs into three values for INSERT OR REPLACE. With no failures
            // the server returns null, which KIgNgraf is expected to give as DBNull.Value.
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("PROGRAMAS", "UPD1\tp1\t0\nUPD2\tp2\t0", -1, out int errors, ref ownerData));
            Assert.Equal(0, errors);
            Assert.Equal(new object[] { "p2" }, Rows(kactus, "SELECT PATH FROM PROGRAMAS WHERE COD_PROG = ?", "UPD2"));

            // "UPD4" splits into one value, too few for the table, so that insert fails and is
            // counted; MaxErrors -1 means no cap, so the loop carries on.
            Assert.Equal("UPD4", kactus.AS_ApplyUpdates("PROGRAMAS", "UPD3\tp3\t0\nUPD4", -1, out errors, ref ownerData));
            Assert.Equal(1, errors);
        }

        [Fact]
        public void AS_GetRecords_TakesParamsAsValueArrayOrDBNull()
        {
            using var kactus = Login();
            object parameters = "NOMINA";
            // A single value given as Params fills the one ? mark. The expected text holds a real
            // tab between the two columns, and parameters is expected to come back as "".
            Assert.Equal(@"NOMINA	C:\Kactus\Nomina.exe", kactus.AS_GetRecords("PROGRAMAS", -1, out int count, 0, "SELECT COD_PROG, PATH FROM PROGRAMAS WHERE COD_PROG = ?", ref parameters, ref ownerData));
            Assert.Equal(1, count);
            Assert.Equal("", parameters);

            parameters = new object[] { "NOMINA", "REPORTES" };
            // An array gives one value per ? mark.
            Assert.Equal("NOMINA\nREPORTES", kactus.AS_GetRecords("PROGRAMAS", -1, out count, 0, "SELECT COD_PROG FROM PROGRAMAS WHERE COD_PROG IN (?, ?) ORDER BY 1", ref parameters, ref ownerData));
            Assert.Equal(2, count);
            Assert.Equal("", parameters);

            parameters = DBNull.Value;
            // A null CommandText is expected to reach the server as "", so it selects the whole
            // table, and Count 1 keeps only the first row.
            Assert.StartsWith("NOMINA\t", (string)kactus.AS_GetRecords("PROGRAMAS", 1, out count, 0, null, ref parameters, ref ownerData));
            Assert.Equal(1, count);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void RowRequestExecuteAndDataRequest()
        {
            using var kactus = Login();
            // The match is on USUARIOS' first column (COD_USUA), and the whole row comes back
            // tab-joined, CLAVE included.
            Assert.Equal("ADMIN\tadmin\tAdministrador", kactus.AS_RowRequest("USUARIOS", "ADMIN", 0, ref ownerData));
            Assert.Null(kactus.AS_RowRequest("USUARIOS", "NONE", 0, ref ownerData));

            object parameters = "executed";
            // The server wraps the single Params value in a one-element array for the one ? mark.
            kactus.AS_Execute("RMT", "INSERT INTO RMT (DATOS) VALUES (?)", ref parameters, ref ownerData);
            // SQLite returns COUNT(*) as a long, hence 1L.
            Assert.Equal(1L, kactus.AS_DataRequest("RMT", new object[] { "SELECT COUNT(*) FROM RMT WHERE DATOS = ?", "executed" }));

            // DBNull reaches the server as an empty statement.
            Assert.Equal("Empty SQL statement", Assert.Throws<COMException>(() => kactus.AS_DataRequest("RMT", DBNull.Value)).Message);
        }

        [Fact]
        public void CallBeforeLogin_ThrowsTheServerFaultText()
        {
            using var kactus = Connect();
            // The session check throws a FaultException whose message the server sends; KIgNgraf
            // is expected to raise it as a COMException.
            Assert.Equal("La sesión no está abierta: ingrese primero", Assert.Throws<COMException>(() => kactus.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void LostConnection_ReconnectsAndLogsInAgain()
        {
            using var kactus = Login();
            kactus.AsignaEmpresa(new object[] { "EMPRESA1" });
            // Killing the server ends the session and loses the company, but the database file
            // stays.
            server.Restart();

            Assert.Equal(1, kactus.Generic(new object[] { "x" }, out object output));
            // KIgNgraf is expected to reconnect and log in again as ADMIN; the company is null
            // because the new session never got AsignaEmpresa.
            Assert.Equal(new object[] { "ADMIN", null, "x" }, (object[])output);
        }

        [Fact]
        public void LostConnection_WithRejectedLogin_ThrowsTheLoginError()
        {
            // USUARIOS columns are COD_USUA, CLAVE and NOMBRE, so this creates RELOGIN with
            // password "one".
            using (var admin = Login())
                Rows(admin, "INSERT OR REPLACE INTO USUARIOS VALUES ('RELOGIN', 'one', 'Relogin')");
            using var kactus = Login("RELOGIN", "one");
            // The password changes while the session stays open, so the automatic re-login after
            // the restart still sends "one" and is rejected.
            Rows(kactus, "UPDATE USUARIOS SET CLAVE = 'two' WHERE COD_USUA = 'RELOGIN'");
            server.Restart();

            Assert.Equal("Usuario o clave no válidos", Assert.Throws<COMException>(() => kactus.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            var kactus = Login();
            // After Dispose, every later call is expected to throw a COMException.
            kactus.Dispose();
            Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
        }
    }
}
