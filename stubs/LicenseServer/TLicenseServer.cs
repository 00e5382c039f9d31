// Stands in for the maker's licence server: takes "command key" lines over TCP and answers "key refused".
using System;
using System.Net;
using System.Text;
using System.Threading;
using TCPNET;

namespace LicenseServer
{
    public class TLicenseServer : TTCPListener, IDisposable
    {
        public int Port
        {
            get { return ((IPEndPoint)server.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Listens on loopback at port (0 picks a free one, see Port).
        /// </summary>
        public static TLicenseServer Start(int port)
        {
            TLicenseServer licenseServer = new TLicenseServer();
            licenseServer.OnGotMessage += licenseServer.Answer;
            licenseServer.Initialize(new IPEndPoint(IPAddress.Loopback, port));
            return licenseServer;
        }

        void Answer(byte[] data, TServerClientParams client)
        {
            foreach (string line in Encoding.ASCII.GetString(data).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] words = line.Split(' ');
                SendMessageTo(words[words.Length - 1] + " refused\r\n", client);
            }
        }

        public new void Dispose()
        {
            AllowConnections = false;
            ServerAllowWork = false;
            foreach (TServerClientParams client in Clients.ToArray())
            {
                client.Client.Close();
            }
            ThreadServerProcess.Join();
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8005;
            Start(port);
            Console.WriteLine("Licence server stand-in on 127.0.0.1:" + port + ", refusing every key.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
