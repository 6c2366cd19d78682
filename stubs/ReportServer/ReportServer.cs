// Stand-in for the remote reporting endpoint that the POS service polls, on http://127.0.0.1:<port>/api/Response.
// GET answers the next queued request as a JSON string, or "" when none is queued; POST takes a reply, whose body
// is a JSON string, with the clientid and username headers it came with.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json;

namespace ReportServerStub
{
    public record Reply(string ClientId, string UserName, string Data);

    public sealed class ReportServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly ConcurrentQueue<string> requests = new ConcurrentQueue<string>();

        /// <summary>The replies posted so far, each with the text that its JSON string holds.</summary>
        public BlockingCollection<Reply> Replies { get; } = new BlockingCollection<Reply>();

        public bool Idle => requests.IsEmpty;

        public ReportServer(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            _ = Serve();
        }

        /// <summary>Queues a request line such as mgr$RS for the next poll.</summary>
        public void Enqueue(string request) => requests.Enqueue(request);

        public void Dispose() => listener.Close();

        async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                HttpListenerRequest request = context.Request;
                string answer;
                if (request.Url.AbsolutePath != "/api/Response")
                {
                    context.Response.StatusCode = 404;
                    answer = "";
                }
                else if (request.HttpMethod == "POST")
                {
                    string body = await new StreamReader(request.InputStream, Encoding.UTF8).ReadToEndAsync();
                    Replies.Add(new Reply(request.Headers["clientid"], request.Headers["username"], JsonSerializer.Deserialize<string>(body)));
                    answer = JsonSerializer.Serialize("OK");
                }
                else
                {
                    answer = JsonSerializer.Serialize(requests.TryDequeue(out string next) ? next : "");
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }
    }
}
