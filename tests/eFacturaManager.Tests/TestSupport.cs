using eFacturaManager.Abstract.Services;
using eFacturaManager.Core.Services;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace eFacturaManager.Tests
{
    /// <summary>
    /// Answers an HttpClient's requests in the test and keeps them, with their bodies.
    /// </summary>
    public class StubHttpHandler : HttpMessageHandler
    {
        private readonly Func<HttpRequestMessage, HttpResponseMessage> _answer;

        public StubHttpHandler(Func<HttpRequestMessage, HttpResponseMessage> answer)
        {
            _answer = answer;
        }

        public List<(HttpRequestMessage Request, string Body)> Requests { get; } = new();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The body is read as a string before answering, so tests can assert on it later. It
            // is null when the request has no content.
            var body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
            // Locked because requests can arrive from several threads at once.
            lock (Requests) Requests.Add((request, body));
            return _answer(request);
        }

        public static HttpResponseMessage Reply(HttpStatusCode status, string body, string mediaType = "application/json") =>
            new(status) { Content = new StringContent(body, Encoding.UTF8, mediaType) };

        /// <summary>
        /// The ZIP SPV hands out for message id, as application/zip.
        /// </summary>
        public static HttpResponseMessage ZipReply(string id)
        {
            // A new folder for each reply, so ZIPs built for different ids don't overwrite each
            // other.
            var zip = new ByteArrayContent(File.ReadAllBytes(TestFiles.InvoiceZip(TestFiles.NewFolder(), id)));
            zip.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/zip");
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = zip };
        }
    }

    /// <summary>
    /// An HTTP listener on 127.0.0.1 for the calls that take their address as a parameter.
    /// </summary>
    public sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new();

        public LoopbackServer(Func<HttpListenerRequest, string, (int Status, string Body)> answer)
        {
            // Port 0 lets the system pick a free port. The probe is stopped so HttpListener can
            // bind that port, and another process could take it in between.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener prefixes must end with a slash.
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _ = Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContextAsync throws once the listener is closed; that ends the loop
                    // quietly.
                    try { context = await _listener.GetContextAsync(); } catch { return; }
                    // The whole body is read before the answer is chosen, since the answer depends
                    // on it.
                    var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                    lock (Requests) Requests.Add((context.Request, body));
                    var (status, reply) = answer(context.Request, body);
                    context.Response.StatusCode = status;
                    var bytes = Encoding.UTF8.GetBytes(reply);
                    await context.Response.OutputStream.WriteAsync(bytes);
                    // Closing the response sends it; without this the client keeps waiting.
                    context.Response.Close();
                }
            });
        }

        public string Url { get; }

        public List<(HttpListenerRequest Request, string Body)> Requests { get; } = new();

        public void Dispose() => _listener.Close();
    }

    /// <summary>
    /// The program's folders, under a temporary folder of the test.
    /// </summary>
    public class TestAppDataFolder : IAppDataFolderService
    {
        /// <summary>
        /// Each instance gets its own temporary folder, so tests don't share settings files.
        /// </summary>
        public string Root { get; } = TestFiles.NewFolder();

        public string GetMainAppDataFolderPath() => Root;
        /// <summary>
        /// CreateDirectory is called on every use; it creates the folder when it is missing and
        /// returns the existing one otherwise.
        /// </summary>
        public string GetXmlFilesFolderPath() => Directory.CreateDirectory(Path.Combine(Root, "XMLFiles")).FullName;
        public string GetPdfFilesFolderPath() => Directory.CreateDirectory(Path.Combine(Root, "PDFFiles")).FullName;
        public string GetDocumentsFolderPath() => Directory.CreateDirectory(Path.Combine(Root, "Documents")).FullName;

        /// <summary>
        /// The settings service as the program makes it, loaded (a Demo connection).
        /// </summary>
        public static EFacturaSettingsService LoadedSettings()
        {
            var settings = new EFacturaSettingsService(new TestAppDataFolder());
            settings.Load().GetAwaiter().GetResult();
            return settings;
        }
    }
}
