// Stand-in for Microsoft SQL Server, written for this project's tests and local runs.
// Usage: dotnet SqlServer.dll <port> [script.sql ...]
// Loads the scripts in order (batches split on lines holding only GO), prints "ready ..." and
// serves TDS on 127.0.0.1:<port> (port 0 picks a free port, shown in the ready line).
using System.Net;
using System.Net.Sockets;
using SqlServerStub;

if (args.Length < 1 || !int.TryParse(args[0], out int port))
{
    Console.Error.WriteLine("usage: SqlServer <port> [script.sql ...]");
    return 2;
}
var engine = new Engine();
int errors = 0;
foreach (var file in args.Skip(1))
{
    if (!File.Exists(file)) { Console.Error.WriteLine($"{file}: file not found"); errors++; continue; }
    errors += engine.RunScript(file);
}
if (errors > 0) Console.Error.WriteLine($"{errors} error(s) while loading scripts");
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"ready on 127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}");
Console.Out.Flush();
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => new TdsConnection(client, engine).Run()) { IsBackground = true }.Start();
}
