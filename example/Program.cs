// Does the MIDAS client's part: creates KNmPrima, connects it to the app server, logs in, and
// reads the server's date, the providers and the rows of the first provider.
using System;
using System.Data;
using System.IO;
using KNmPrimaBD;

static class Example
{
    static int Main(string[] args)
    {
        using (KNmPrima prima = new KNmPrima())
        {
            prima.Set_Appserver(args[0], args[1]);
            object user;
            string error;
            if (prima.ProgramLogin(new object[] { args[2], args[3] }, out user, out error) != 1 || error != "")
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine("Usuario: " + ((object[])user)[1]);
            Console.WriteLine("Fecha del servidor: " + prima.BuscarFechaServidor());
            string providers = (string)prima.AS_GetProviderNames();
            Console.WriteLine("Proveedores: " + providers);
            object parameters = DBNull.Value, owner = null;
            int count;
            object packet = prima.AS_GetRecords(providers.Split(',')[0], -1, out count, 0, null, ref parameters, ref owner);
            DataSet rows = new DataSet();
            rows.ReadXml(new StringReader((string)packet));
            foreach (DataRow row in rows.Tables[0].Rows)
                Console.WriteLine(string.Join(" | ", row.ItemArray));
        }
        return 0;
    }
}
