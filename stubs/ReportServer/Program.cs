// Stand-in for the remote reporting endpoint: queues the request lines read from standard input (such as mgr$RS or
// mgr$BS#01/12/2026#14/12/2026) for the POS service's polls and prints each reply that the service posts back.
// Usage: dotnet run --project stubs/ReportServer -- <port>
using ReportServerStub;

if (args.Length < 1 || !int.TryParse(args[0], out int port))
{
    Console.Error.WriteLine("usage: ReportServer <port>");
    return 2;
}
using var server = new ReportServer(port);
server.Start();
Console.WriteLine("Report endpoint stand-in on http://127.0.0.1:" + port + "/api/Response: type a request a line, such as mgr$RS.");
_ = Task.Run(() =>
{
    foreach (Reply reply in server.Replies.GetConsumingEnumerable())
    {
        Console.WriteLine("reply for " + reply.UserName + " from client " + reply.ClientId + ": " + reply.Data);
    }
});
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim() != "") server.Enqueue(line.Trim());
}
// Input has ended: let the service take what is queued, then give its last replies time to arrive.
while (!server.Idle) await Task.Delay(200);
await Task.Delay(10000);
return 0;
