// A plain stand-in for the application server behind IKNmPrimaWCF, which can't be had here: it
// hosts the library's own contract on net.tcp over an in-memory SQLite database made at start.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPrimaBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmPrimaWCF
{
public static class Program
{
    static void Main(string[] args)
    {
        Open(int.Parse(args[0]));
        Console.WriteLine("KNmPrimaWCF escuchando en net.tcp://localhost:" + args[0] + "/IKNmPrimaWCF");
        Thread.Sleep(Timeout.Infinite);
    }

    public static ServiceHost Open(int port)
    {
        ServiceHost host = new ServiceHost(typeof(Service));
        host.AddServiceEndpoint(typeof(IKNmPrimaWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKNmPrimaWCF");
        host.Open();
        return host;
    }
}

// Mono's WCF sends the message of a FaultException, or of a database error, only with
// IncludeExceptionDetailInFaults.
[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
public class Service : IKNmPrimaWCF
{
    const string Script = @"
CREATE TABLE empleados (codigo INTEGER PRIMARY KEY, nombre TEXT, salario DOUBLE);
INSERT INTO empleados VALUES (1, 'Ana Ruiz', 2500), (2, 'Luis Mora', 1800), (5, 'Eva Sanz', 3100);
CREATE TABLE usuarios (usuario TEXT, clave TEXT, nombre TEXT);
INSERT INTO usuarios VALUES ('admin', 'admin', 'Administrador'), ('jperez', 'clave', 'Juan Perez');
CREATE TABLE programas (codigo TEXT, ruta TEXT);
INSERT INTO programas VALUES ('NOM', 'C:\Programas\Nomina.exe'), ('PER', 'C:\Programas\Personal.exe');
CREATE TABLE salidas (programa TEXT, usuario TEXT, fecha TEXT);
INSERT INTO salidas VALUES ('NOM', 'admin', '2026-01-02 08:00:00');
CREATE TABLE rmt (empresa TEXT, usuario TEXT, dato TEXT);
INSERT INTO rmt VALUES ('1', 'admin', 'inicio');";

    static readonly SqliteConnection Db = Create();

    string usuario;
    string empresa;

    static SqliteConnection Create()
    {
        SqliteConnection db = new SqliteConnection("Data Source=:memory:");
        db.Open();
        new SqliteCommand(Script, db).ExecuteNonQuery();
        return db;
    }

    // Runs sql with values as @p1, @p2, ...
    static DataTable Query(string sql, object[] values, out int changed)
    {
        lock (Db)
        {
            SqliteCommand command = new SqliteCommand(sql, Db);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + (i + 1), values[i]);
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                DataTable table = new DataTable();
                table.Load(reader);
                changed = reader.RecordsAffected;
                return table;
            }
        }
    }

    static DataTable Query(string sql, params object[] values)
    {
        int changed;
        return Query(sql, values, out changed);
    }

    static object[] Values(DataTable table)
    {
        List<object> values = new List<object>();
        foreach (DataRow row in table.Rows)
            values.AddRange(row.ItemArray.Select(v => v is DBNull ? null : v));
        return values.ToArray();
    }

    static string Packet(DataTable table, string provider)
    {
        table.TableName = provider;
        StringWriter writer = new StringWriter();
        table.WriteXml(writer, XmlWriteMode.WriteSchema);
        return writer.ToString();
    }

    void LoggedIn()
    {
        if (usuario == null)
            throw new FaultException("La sesion no ha ingresado");
    }

    string Provider(string name)
    {
        LoggedIn();
        if (!AS_GetProviderNames().ToString().Split(',').Contains(name))
            throw new FaultException("Proveedor desconocido: " + name);
        return name;
    }

    public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
        DataTable user = Query("SELECT usuario, nombre FROM usuarios WHERE usuario = @p1 AND clave = @p2", pDataIN[0], pDataIN[1]);
        pDataOUT = Values(user);
        if (user.Rows.Count == 0)
        {
            pStError = "Usuario o clave no validos";
            return 0;
        }
        usuario = (string)pDataOUT[0];
        pStError = "";
        return 1;
    }

    public DateTime BuscarFechaServidor()
    {
        return DateTime.Now;
    }

    public void AsignaEmpresa(object[] pDataIN)
    {
        LoggedIn();
        empresa = Convert.ToString(pDataIN[0]);
    }

    public int GenerarRMT(object[] pDataIN)
    {
        LoggedIn();
        foreach (object dato in pDataIN)
            Query("INSERT INTO rmt (empresa, usuario, dato) VALUES (@p1, @p2, @p3)", empresa, usuario, dato);
        return pDataIN.Length;
    }

    public void ActualizarSalidas(string pStCodProg)
    {
        LoggedIn();
        Query("INSERT INTO salidas (programa, usuario, fecha) VALUES (@p1, @p2, @p3)", pStCodProg, usuario, DateTime.Now);
    }

    public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
    {
        LoggedIn();
        pDataOUT = pArrPrograma.Select(codigo =>
        {
            DataTable ruta = Query("SELECT ruta FROM programas WHERE codigo = @p1", codigo);
            if (ruta.Rows.Count == 0)
                return "";
            return (object)(ruta.Rows[0][0] + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams));
        }).ToArray();
    }

    // The stand-in has no generic procedures: it gives back what it received.
    public int Generic(object[] pDataIN, out object[] pDataOUT)
    {
        LoggedIn();
        pDataOUT = pDataIN;
        return pDataIN.Length;
    }

    public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
        LoggedIn();
        pDataOUT = new object[0];
        pStError = "";
        try
        {
            int changed;
            DataTable rows = Query((string)pDataIN[0], pDataIN.Skip(1).ToArray(), out changed);
            if (rows.Columns.Count == 0)
                return changed;
            pDataOUT = Values(rows);
            return rows.Rows.Count;
        }
        catch (SqliteException e)
        {
            pStError = e.Message;
            return -1;
        }
    }

    public object AS_GetProviderNames()
    {
        LoggedIn();
        return string.Join(",", Values(Query("SELECT name FROM sqlite_master WHERE type = 'table'")));
    }

    public object AS_GetParams(string ProviderName, ref object OwnerData)
    {
        DataTable table = Query("SELECT * FROM " + Provider(ProviderName) + " LIMIT 0");
        return string.Join(",", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
    }

    public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
    {
        string provider = Provider(ProviderName);
        DataTable table = Query(CommandText != "" ? CommandText : "SELECT * FROM " + provider, Params);
        while (Count >= 0 && table.Rows.Count > Count)
            table.Rows.RemoveAt(Count);
        RecsOut = table.Rows.Count;
        return Packet(table, provider);
    }

    public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
    {
        return Packet(Query("SELECT * FROM " + Provider(ProviderName) + " WHERE rowid = @p1", Row), ProviderName);
    }

    public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
    {
        string provider = Provider(ProviderName);
        DataSet delta = new DataSet();
        delta.Tables.Add(Query("SELECT * FROM " + provider + " LIMIT 0"));
        delta.Tables[0].TableName = provider;
        delta.EnforceConstraints = false;
        delta.ReadXml(new StringReader((string)Delta), XmlReadMode.DiffGram);
        lock (Db)
        {
            SqliteDataAdapter adapter = new SqliteDataAdapter("SELECT * FROM " + provider, Db);
            adapter.ContinueUpdateOnError = true;
            new SqliteCommandBuilder(adapter).ConflictOption = ConflictOption.OverwriteChanges;
            adapter.Update(delta.Tables[0]);
        }
        DataRow[] errors = delta.Tables[0].GetErrors();
        ErrorCount = errors.Length;
        return errors.Length == 0 ? null : string.Join("; ", errors.Select(r => r.RowError));
    }

    public object AS_DataRequest(string ProviderName, object[] Data)
    {
        Provider(ProviderName);
        return string.Join(",", Data);
    }

    public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
    {
        Provider(ProviderName);
        int changed;
        Query(CommandText, Params == null ? new object[0] : new[] { Params }, out changed);
        Params = changed;
    }
}
}
