// Stand-in for Microsoft SQL Server, for running and testing the POS service where no SQL Server can be had.
// Usage: dotnet run --project stubs/SqlServer -- <port> <script.sql> [<script.sql> ...]
// It loads the scripts (the schema first, then any data) into an in-memory SQLite database and answers
// System.Data.SqlClient over TDS on 127.0.0.1:<port>. Data scripts store dates as 'yyyy/MM/dd', or
// 'yyyy/MM/dd HH:mm:ss' where a time is kept: SQLite compares them as text, in the form the service's SQL sends.
using SqlServerStub;

if (args.Length < 1 || !int.TryParse(args[0], out int port))
{
    Console.Error.WriteLine("usage: SqlServer <port> <script.sql> [<script.sql> ...]");
    return 2;
}
using var server = new TdsServer(port, args.Skip(1).ToArray());
server.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + server.Port);
await Task.Delay(Timeout.Infinite);
return 0;
