/*
 * Drives KNmPrima's calls end to end over net.tcp against the KNmPrimaWCF service, which the
 * static initializers open once for the whole class. Every test shares that host and its single
 * in-memory SQLite database, so rows one test changes (employee 1 deleted, employee 5's salary,
 * new programas and rmt rows) remain for the others. Connect always logs in as admin and ignores
 * the outcome. Restart drops every server session, but the database is a static of the service
 * class and keeps its rows.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmPrimaBD;
using Xunit;

// Each test goes through KNmPrima as its MIDAS client joins it, against the app server's stand-in
// hosted in this process on a free localhost port.
public class KNmPrimaTests
{
    /// <summary>
    /// Port must stay above host: static initializers run in textual order, so otherwise host would
    /// open while Port is still 0.
    /// </summary>
    static readonly int Port = FreePort();
    static ServiceHost host = KNmPrimaWCF.Program.Open(Port);

    /// <summary>
    /// Binding to port 0 lets the system choose a free loopback port; the listener is stopped at
    /// once so the ServiceHost opened next can take that number.
    /// </summary>
    static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// The login result is discarded, so Connect("mala") yields an object whose server session
    /// never logged in, which the fault and reconnect tests rely on.
    /// </summary>
    static KNmPrima Connect(string clave = "admin")
    {
        KNmPrima prima = new KNmPrima();
        prima.Set_Appserver("localhost", Port.ToString());
        object data;
        string error;
        prima.ProgramLogin(new object[] { "admin", clave }, out data, out error);
        return prima;
    }

    /// <summary>
    /// Aborting the host and reopening it on the same port ends the sessions that existing KNmPrima
    /// objects hold, so their next call must reach a fresh session.
    /// </summary>
    static void Restart()
    {
        host.Abort();
        host = KNmPrimaWCF.Program.Open(Port);
    }

    /// <summary>
    /// The server writes each packet with its schema, so column types survive and the rows land in
    /// the first table of the DataSet.
    /// </summary>
    static DataTable Read(object packet)
    {
        DataSet rows = new DataSet();
        rows.ReadXml(new StringReader((string)packet));
        return rows.Tables[0];
    }

    /// <summary>
    /// EjecutarSQL flattens the result rows into one array in row order, e.g. two rows of (codigo,
    /// nombre) become { 2L, "Luis Mora Gil", 9L, "Ivan Diaz" }.
    /// </summary>
    static object[] Sql(KNmPrima prima, params object[] input)
    {
        object rows;
        string error;
        prima.EjecutarSQL(input, out rows, out error);
        return (object[])rows;
    }

    [Fact]
    public void Login()
    {
        using (KNmPrima prima = new KNmPrima())
        {
            prima.Set_Appserver("localhost", Port.ToString());
            object data;
            string error;
            Assert.Equal(0, prima.ProgramLogin(new object[] { "admin", "mala" }, out data, out error));
            Assert.Equal("Usuario o clave no validos", error);
            Assert.Equal(1, prima.ProgramLogin(new object[] { "admin", "admin" }, out data, out error));
            Assert.Equal(new object[] { "admin", "Administrador" }, data);
        }
    }

    [Fact]
    public void ReadsProvider()
    {
        using (KNmPrima prima = Connect())
        {
            // The 5 is bound as @p1 in the command text, selecting only codigo 5.
            object owner = null, parameters = 5;
            int count;
            Assert.Contains("empleados", ((string)prima.AS_GetProviderNames()).Split(','));
            Assert.Equal("codigo,nombre,salario", prima.AS_GetParams("empleados", ref owner));
            object packet = prima.AS_GetRecords("empleados", -1, out count, 0, "SELECT * FROM empleados WHERE codigo = @p1", ref parameters, ref owner);
            Assert.Equal(1, count);
            // The test expects the Params argument to come back as an empty string after the read.
            Assert.Equal("", parameters);
            Assert.Equal("Eva Sanz", Read(packet).Rows[0]["nombre"]);
            // An empty command text makes the server read the whole provider, and a Count of 2
            // trims the result to two rows.
            packet = prima.AS_GetRecords("empleados", 2, out count, 0, "", ref parameters, ref owner);
            Assert.Equal(2, count);
            Assert.Equal(2, Read(packet).Rows.Count);
            // codigo is an INTEGER PRIMARY KEY, which SQLite makes the rowid, so the row request
            // for 5 finds Eva Sanz.
            Assert.Equal("Eva Sanz", Read(prima.AS_RowRequest("empleados", 5, 0, ref owner)).Rows[0]["nombre"]);
        }
    }

    [Fact]
    public void AppliesUpdates()
    {
        using (KNmPrima prima = Connect())
        {
            object owner = null, parameters = DBNull.Value;
            int count;
            DataTable rows = Read(prima.AS_GetRecords("empleados", -1, out count, 0, null, ref parameters, ref owner));
            // Marking the loaded rows unchanged makes the DiffGram carry only the update, delete
            // and insert that follow.
            rows.AcceptChanges();
            rows.Select("codigo = 2")[0]["nombre"] = "Luis Mora Gil";
            rows.Select("codigo = 1")[0].Delete();
            rows.Rows.Add(9, "Ivan Diaz", 2000);
            StringWriter delta = new StringWriter();
            rows.DataSet.WriteXml(delta, XmlWriteMode.DiffGram);
            Assert.Equal(DBNull.Value, prima.AS_ApplyUpdates("empleados", delta.ToString(), -1, out count, ref owner));
            Assert.Equal(0, count);
            // SQLite integers come back as Int64, hence 2L and 9L; codigo 1 is missing because its
            // delete was applied.
            Assert.Equal(new object[] { 2L, "Luis Mora Gil", 9L, "Ivan Diaz" }, Sql(prima, "SELECT codigo, nombre FROM empleados WHERE codigo IN (1, 2, 9) ORDER BY codigo"));

            rows.AcceptChanges();
            // Clearing the constraints lets a second row with codigo 5 be added locally; the
            // server's insert then fails on its primary key, giving one row error whose text
            // contains "constraint".
            rows.Constraints.Clear();
            rows.Rows.Add(5, "Repetido", 1);
            delta = new StringWriter();
            rows.DataSet.WriteXml(delta, XmlWriteMode.DiffGram);
            Assert.Contains("constraint", (string)prima.AS_ApplyUpdates("empleados", delta.ToString(), -1, out count, ref owner));
            Assert.Equal(1, count);
        }
    }

    [Fact]
    public void RequestsAndExecutes()
    {
        using (KNmPrima prima = Connect())
        {
            object owner = "dueño", parameters = 5;
            Assert.Equal("a,1", prima.AS_DataRequest("empleados", new object[] { "a", 1 }));
            // The server binds the 5 as @p1 and hands back the number of changed rows through the
            // same argument, leaving the owner data untouched.
            prima.AS_Execute("empleados", "UPDATE empleados SET salario = 3200 WHERE codigo = @p1", ref parameters, ref owner);
            Assert.Equal(1, parameters);
            Assert.Equal("dueño", owner);
            Assert.Equal(new object[] { 3200.0 }, Sql(prima, "SELECT salario FROM empleados WHERE codigo = 5"));
        }
    }

    [Fact]
    public void GenericAndServerDate()
    {
        using (KNmPrima prima = Connect())
        {
            object output;
            Assert.Equal(2, prima.Generic(new object[] { "x", 3 }, out output));
            Assert.Equal(new object[] { "x", 3 }, output);
            // Server and test share one process and clock, so a one-minute window suffices.
            Assert.InRange(prima.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }
    }

    [Fact]
    public void ProgramsExitsAndCompany()
    {
        using (KNmPrima prima = Connect())
        {
            object paths;
            // "XX" has no programas row and maps to an empty string; "-a" is appended to a found
            // path after one space.
            prima.BuscarPathProgramaArreglo(new object[] { "NOM", "XX" }, "-a", "U", "admin", out paths);
            Assert.Equal(new object[] { @"C:\Programas\Nomina.exe -a", "" }, paths);
            prima.ActualizarSalidas("PER");
            Assert.Equal(new object[] { "admin" }, Sql(prima, "SELECT usuario FROM salidas WHERE programa = @p1", "PER"));
            prima.AsignaEmpresa(new object[] { "7" });
            // GenerarRMT inserts one rmt row per item, tagged with the company set just before and
            // the logged-in user, and returns the item count.
            Assert.Equal(2, prima.GenerarRMT(new object[] { "d1", "d2" }));
            Assert.Equal(new object[] { "admin", "d1", "admin", "d2" }, Sql(prima, "SELECT usuario, dato FROM rmt WHERE empresa = @p1", "7"));
        }
    }

    [Fact]
    public void ExecutesSql()
    {
        using (KNmPrima prima = Connect())
        {
            object rows;
            string error;
            // For a statement without result columns the return is the number of changed rows; for
            // a query it is the row count, and a SQLite error gives -1 with its message.
            Assert.Equal(1, prima.EjecutarSQL(new object[] { "INSERT INTO programas VALUES (@p1, @p2)", "CON", "C:\\c.exe" }, out rows, out error));
            Assert.Equal(1, prima.EjecutarSQL(new object[] { "SELECT ruta FROM programas WHERE codigo = @p1", "CON" }, out rows, out error));
            Assert.Equal(new object[] { "C:\\c.exe" }, rows);
            Assert.Equal(-1, prima.EjecutarSQL(new object[] { "SELEC nada" }, out rows, out error));
            Assert.Contains("syntax error", error);
        }
    }

    [Fact]
    public void EmptyValuesGoAsEmptyString()
    {
        using (KNmPrima prima = Connect())
        {
            object owner = null, parameters = DBNull.Value, output;
            int count;
            // The test expects DBNull to reach the server as a one-item array holding an empty
            // string, hence the count of 1.
            Assert.Equal(1, prima.Generic(DBNull.Value, out output));
            Assert.Equal(new object[] { "" }, output);
            Assert.Equal("", prima.AS_DataRequest("empleados", DBNull.Value));
            Assert.NotEmpty(Read(prima.AS_GetRecords("empleados", -1, out count, 0, null, ref parameters, ref owner)).Rows);
            Assert.Equal("", parameters);
        }
    }

    [Fact]
    public void ServerFaultsReachCallerAsComException()
    {
        using (KNmPrima prima = Connect("mala"))
            Assert.Equal("La sesion no ha ingresado", Assert.Throws<COMException>(() => prima.AS_GetProviderNames()).Message);
        using (KNmPrima prima = Connect())
        {
            object owner = null, paths;
            Assert.Equal("Proveedor desconocido: nada", Assert.Throws<COMException>(() => prima.AS_GetParams("nada", ref owner)).Message);
            // Passing a string where the server takes an array makes the server throw, and the
            // test expects that exception's type name in the COMException message.
            Assert.Contains("System.InvalidCastException", Assert.Throws<COMException>(() => prima.BuscarPathProgramaArreglo("NOM", "", "", "", out paths)).Message);
        }
    }

    [Fact]
    public void ReconnectsWithNewLogin()
    {
        using (KNmPrima prima = Connect())
        using (KNmPrima refused = Connect("mala"))
        {
            object owner = null, parameters = DBNull.Value, output;
            int count;
            // After each restart the earlier session is gone, yet the test expects the next call
            // on prima to succeed.
            Restart();
            Assert.NotEmpty(Read(prima.AS_GetRecords("empleados", -1, out count, 0, "", ref parameters, ref owner)).Rows);
            Restart();
            Assert.Equal(new object[] { "Administrador" }, Sql(prima, "SELECT nombre FROM usuarios WHERE usuario = 'admin'"));
            Restart();
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => prima.Generic(new object[] { 1 }, out output)).Message);
            // Among the shown server's replies, this text comes only from ProgramLogin, so the
            // test expects a failed login attempt to surface on this call as a COMException.
            Assert.Equal("Usuario o clave no validos", Assert.Throws<COMException>(() => refused.AS_GetRecords("empleados", -1, out count, 0, "", ref parameters, ref owner)).Message);
        }
    }
}
