// Does the host's part that a desktop client does with the library, against a running app server:
//   dotnet run --project examples -- HOST PORT USER PASSWORD SQL
using System;
using KNmEtsenBD;

KNmEtsen server = new KNmEtsen();
server.Set_Appserver(args[0], args[1]);

int result = server.ProgramLogin(new object[] { args[2], args[3] }, out object dataOut, out string error);
Console.WriteLine("ProgramLogin: " + result + " " + Show(dataOut) + " " + error);
if (result != 0)
{
    return 1;
}

object ownerData = null;
object applied = server.AS_ApplyUpdates("Clientes", new object[] { 1, "Ana" }, 0, out int errorCount, ref ownerData);
Console.WriteLine("AS_ApplyUpdates: " + Show(applied) + ", errors " + errorCount);

object parameters = DBNull.Value;
object records = server.AS_GetRecords("Clientes", -1, out int recsOut, 0, "", ref parameters, ref ownerData);
Console.WriteLine("AS_GetRecords: " + Show(records) + ", " + recsOut + " records");

result = server.EjecutarSQL(new object[] { args[4] }, out dataOut, out error);
Console.WriteLine("EjecutarSQL: " + result + " " + Show(dataOut) + " " + error);

server.Dispose();
return 0;

static string Show(object value)
{
    return value is object[] array ? "{" + string.Join(", ", Array.ConvertAll(array, Show)) + "}" : value is DBNull ? "DBNull" : value + "";
}
