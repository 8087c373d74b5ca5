using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Plugin.Tests
{
    /// <summary>
    /// Starts the service stand-in (stubs/server) on a free port and logs on the way LogonWindow
    /// does; stops the stand-in at the end.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public const string Username = "demo", Password = "demo247";
        public readonly string Server;
        readonly Process process;

        public ServiceFixture()
        {
            DirectoryInfo root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "stubs", "server", "server.py")))
                root = root.Parent;
            int port = FreePort();
            process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(root.FullName, "stubs", "server", "server.py") + "\" --port " + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            process.ErrorDataReceived += (sender, e) => { };
            process.BeginErrorReadLine();
            // The stand-in prints its address once it listens.
            process.StandardOutput.ReadLine();
            Server = "http://127.0.0.1:" + port;
            LogOn();
        }

        /// <summary>
        /// LogonWindow's part, when the right password is given.
        /// </summary>
        public void LogOn()
        {
            if (!Network.Instance.checkIfGarsazaServer(Server))
                throw new InvalidOperationException("The stand-in did not answer at " + Server);
            Network.Instance.logon(Username, Password, Server, false);
            LoginRefreshTimer.Instance.init(Username, Password, Server, false);
        }

        /// <summary>
        /// A port on this machine where nothing listens.
        /// </summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A WebClient with the headers that DownloadProgress and UploadProgress give theirs.
        /// </summary>
        public WebClient PluginWebClient()
        {
            WebClient webClient = new WebClient();
            webClient.Headers["User-Agent"] = "Garsaza-Plugin";
            webClient.Headers.Add(HttpRequestHeader.Cookie, Network.Instance.getCookie());
            return webClient;
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
