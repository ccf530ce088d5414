// Stand-in for the whitelist server, which can't be had: serves whitelist.json from a folder and
// records the process names proposed through POSTs to ping.php in proposals.txt beside it.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace WhitelistServer
{
    public sealed class WhitelistServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;

        /// <param name="prefix">The address to listen on, such as http://127.0.0.1:8085/.</param>
        /// <param name="folder">The folder that holds whitelist.json.</param>
        public WhitelistServer(string prefix, string folder)
        {
            _folder = folder;
            _listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(ServeAsync);
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    return;
                }
                using var response = context.Response;
                string file = Path.GetFileName(context.Request.Url.AbsolutePath);
                if (context.Request.HttpMethod == "GET" && file == "whitelist.json" && File.Exists(Path.Combine(_folder, file)))
                {
                    byte[] body = File.ReadAllBytes(Path.Combine(_folder, file));
                    response.ContentType = "application/json";
                    await response.OutputStream.WriteAsync(body);
                }
                else if (context.Request.HttpMethod == "POST" && file == "ping.php")
                {
                    using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
                    string proposed = HttpUtility.ParseQueryString(await reader.ReadToEndAsync())["file"];
                    File.AppendAllText(Path.Combine(_folder, "proposals.txt"), proposed + Environment.NewLine);
                    await response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes("OK"));
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
