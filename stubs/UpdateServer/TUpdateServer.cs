// Stands in for the maker's update server: answers getver.php/getinfo.php and serves setup files from a folder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UpdateServer
{
    /// <summary>
    /// The folder holds one subfolder per build type (g, u) with setups named by version (g/1.2.exe),
    /// and news.txt with the news answer (id>>title>>text).
    /// </summary>
    public class TUpdateServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string folder;

        public int Port { get; private set; }

        TUpdateServer(int port, string folder)
        {
            this.folder = folder;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Listens on loopback at port (0 picks a free one, see Port).
        /// </summary>
        public static TUpdateServer Start(int port, string folder)
        {
            return new TUpdateServer(port, folder);
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                byte[] body = Answer(context.Request);
                if (body == null)
                    context.Response.StatusCode = 404;
                else
                {
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                context.Response.Close();
            }
        }

        byte[] Answer(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath.TrimStart('/');
            if (path == "getver.php")
            {
                string type = request.QueryString["type"];
                Version ver = Version.Parse(request.QueryString["ver"]);
                string dir = Path.Combine(folder, type);
                string newest = (Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0])
                    .Select(Path.GetFileName)
                    .Where(f => Version.Parse(Path.GetFileNameWithoutExtension(f)) > ver)
                    .OrderBy(f => Version.Parse(Path.GetFileNameWithoutExtension(f)))
                    .LastOrDefault();
                return Encoding.UTF8.GetBytes(newest == null ? "VERSION OUT OF DATE" : type + "/" + newest);
            }
            if (path == "getinfo.php")
            {
                string news = Path.Combine(folder, "news.txt");
                return Encoding.UTF8.GetBytes(File.Exists(news) ? File.ReadAllText(news) : "");
            }
            string file = Path.Combine(folder, path);
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        public void Dispose()
        {
            listener.Close();
        }

        static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : ".";
            int port = args.Length > 1 ? int.Parse(args[1]) : 8080;
            Start(port, folder);
            Console.WriteLine("Update server stand-in on 127.0.0.1:" + port + ", serving " + Path.GetFullPath(folder));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
