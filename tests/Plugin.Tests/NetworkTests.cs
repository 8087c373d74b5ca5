/*
 * Calls Network the way the windows do, against the local service that ServiceFixture starts once
 * for the whole class. All tests share Network.Instance, its session cookie, and
 * LoginRefreshTimer.Instance. Tests that break the session or change the timer's private fields
 * put them back in finally blocks and call service.LogOn(), so the next test finds a live session.
 * Reflection reaches private state: GarsazaModel's static instance and the timer's interval and
 * server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.JSONobjects;
using RestSharp;
using Xunit;

namespace Plugin.Tests
{
    /// <summary>
    /// The jobs that Network carries, called as the windows call them, against the service
    /// stand-in.
    /// </summary>
    public class NetworkTests : IClassFixture<ServiceFixture>
    {
        /// <summary>
        /// xUnit creates the fixture once and passes the same object to every test in this class.
        /// </summary>
        readonly ServiceFixture service;
        /// <summary>
        /// This is the same singleton that ServiceFixture.LogOn logs on, so its cookie is the
        /// session these calls send.
        /// </summary>
        readonly Network network = Network.Instance;

        public NetworkTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void LogOn()
        {
            // LogonWindow shows "Unauthorized." for a reply that says "Logged off".
            Assert.Contains("Logged off", network.logon(ServiceFixture.Username, "wrong", service.Server, false).Content);
            // FreePort returns a port with no listener, so the check gets no answer and returns
            // false.
            Assert.False(network.checkIfGarsazaServer("http://127.0.0.1:" + ServiceFixture.FreePort()));
            // Right after the check against the dead address, getProjects throws a plain Exception
            // with this message instead of returning an empty list.
            Assert.Equal("No response was received from server", Assert.Throws<Exception>(() => network.getProjects()).Message);

            // Checking the live address again comes before logging on, and the logon then
            // succeeds.
            Assert.True(network.checkIfGarsazaServer(service.Server));
            IRestResponse response = network.logon(ServiceFixture.Username, ServiceFixture.Password, service.Server, false);
            Assert.DoesNotContain("Logged off", response.Content);
            // The cookie is the text of a Cookie header. PluginWebClient copies it into its own
            // requests.
            Assert.StartsWith("GSESSION=", network.getCookie());
            Assert.NotEmpty(network.getProjects());
        }

        [Fact]
        public void AnAuthenticateAnswerLogsOff()
        {
            // loggedOn is set true, so the assertion below can see it go false.
            GarsazaModel model = GarsazaModelTests.ModelWithoutConstructor();
            model.loggedOn = true;
            // Puts this model into GarsazaModel's private static instance field, so that code
            // reaching the model through that field acts on it.
            typeof(GarsazaModel).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, model);
            try
            {
                // A new client holds no session cookie, so the service answers "Authenticate".
                network.checkIfGarsazaServer(service.Server);
                Assert.Equal("Please log on to Galrelor 24/7", Assert.Throws<Exception>(() => network.getProjects()).Message);
                // The Authenticate answer both threw and logged the model off.
                Assert.False(model.isLoggedOn());
            }
            finally
            {
                // Logs on again, because checkIfGarsazaServer left Network.Instance without a
                // session for the tests that follow.
                service.LogOn();
            }
        }

        [Fact]
        public void Browse()
        {
            List<Project> projects = network.getProjects();
            // The names come from the service's data, in this order; AdminFieldsPresent is read
            // from the first project.
            Assert.Equal(new[] { "Harbour Office", "Riverside Homes" }, projects.Select(p => p.Name));
            Assert.True(projects[0].AdminFieldsPresent);

            // Walks project, then folder, then subfolder, then file, using the IDs each step
            // returns.
            List<Folder> top = network.getProjectChildren(projects[0].ID);
            Folder drawings = top.Single(f => f.Name == "Drawings");
            Assert.False(top.Single(f => f.Name == "Archive").Access.ADD);
            Assert.True(drawings.NrChildren > 0);

            Folder structure = network.getFolderChildren(drawings.ID).Single(f => f.Name == "Structure");
            List<Document> files = network.getFolderFiles(structure.ID);
            Document sitePlan = files.Single(d => d.Name == "site-plan.dwg");
            Assert.Equal(new[] { "grid.dwg" }, network.getLinkedFiles(structure.ID, sitePlan.ID).Select(d => d.Name));

            // The preview tooltip of a file.
            IRestResponse preview = null;
            // getDocumentPreview answers through a callback, so the event blocks the test until
            // the callback has run. WaitOne returns false after 10000 ms.
            ManualResetEvent received = new ManualResetEvent(false);
            network.getDocumentPreview(sitePlan.DocumentID, response => { preview = response; received.Set(); });
            Assert.True(received.WaitOne(10000));
            // Bytes 1 to 3 of any PNG file are the ASCII letters PNG.
            Assert.Equal("PNG", Encoding.ASCII.GetString(preview.RawBytes, 1, 3));
        }

        [Fact]
        public void NewFolder()
        {
            // addFolder returns the created Folder, whose ID must then show up among folder 100's
            // children.
            Folder sections = network.addFolder(100, "Sections");
            Assert.Contains(network.getFolderChildren(100), f => f.ID == sections.ID && f.Name == "Sections");
            // A folder added at project level shows up among project 1's children with ParentID 0.
            Folder survey = network.addFolderRoot(1, "Survey");
            Assert.Contains(network.getProjectChildren(1), f => f.ID == survey.ID && f.ParentID == 0);

            // The server's reason reaches UploadWindow as the exception's message.
            Assert.Contains("already exists", Assert.Throws<Exception>(() => network.addFolder(100, "sections")).Message);
            // Just above, "sections" clashed with "Sections" even though the case differs. Project
            // 2 refuses a top-level folder, and the server's reason mentions an administrator.
            Assert.Contains("administrator", Assert.Throws<Exception>(() => network.addFolderRoot(2, "Survey")).Message);
        }

        [Fact]
        public void Upload()
        {
            const int folder = 200, project = 2;
            // A fresh random folder keeps this upload apart from other runs.
            string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(temp);
            File.WriteAllText(Path.Combine(temp, "house.dwg"), "house 1");
            File.WriteAllText(Path.Combine(temp, "frame.dwg"), "frame");

            // No villa.dwg exists yet in folder 200, so getOverwrites returns no entries and
            // house.dwg is stored under the new name.
            Dictionary<string, int> overwrites = upload(temp, "house.dwg", "villa.dwg", folder, project);
            Assert.Empty(overwrites);
            Document villa = network.getFolderFiles(folder).Single(d => d.Name == "villa.dwg");
            // frame.dwg, the other file in the folder, comes back as the one file linked to
            // villa.dwg.
            Assert.Equal(new[] { "frame.dwg" }, network.getLinkedFiles(folder, villa.ID).Select(d => d.Name));

            File.WriteAllText(Path.Combine(temp, "house.dwg"), "house 2");
            overwrites = upload(temp, "house.dwg", "villa.dwg", folder, project);
            // On the second upload, getOverwrites maps villa.dwg to the existing document's ID.
            // uploadFilesSecondPart then adds a revision instead of a new document: still one
            // villa.dwg with the same ID, now RevisionNr 2.
            Assert.Equal(villa.ID, overwrites["villa.dwg"]);
            List<Document> stored = network.getFolderFiles(folder).Where(d => d.Name == "villa.dwg").ToList();
            Assert.Equal(villa.ID, Assert.Single(stored).ID);
            Assert.Equal(2, stored[0].RevisionNr);
            Directory.Delete(temp, true);
        }

        /// <summary>
        /// UploadProgress's part: each file of the folder through the upload servlet, then
        /// getOverwrites and uploadFilesSecondPart, as ExtApp calls them.
        /// </summary>
        Dictionary<string, int> upload(string temp, string mainFile, string newFile, int folder, int project)
        {
            // Each file goes up in its own POST before getOverwrites and uploadFilesSecondPart,
            // which both take the same folder path and file names.
            foreach (string file in Directory.GetFiles(temp))
                service.PluginWebClient().UploadFile(new Uri(service.Server + "/api/servlet.gupld"), "POST", file);
            Dictionary<string, int> overwrites = network.getOverwrites(mainFile, newFile, temp, folder);
            network.uploadFilesSecondPart(mainFile, newFile, temp, overwrites, folder, project);
            return overwrites;
        }

        [Fact]
        public void Download()
        {
            Document sitePlan = network.getFolderFiles(101).Single(d => d.Name == "site-plan.dwg");
            string target = Path.GetTempFileName();

            // The DOWNLOAD request authenticates only through the session cookie that
            // PluginWebClient copies from Network.
            service.PluginWebClient().DownloadFile(new Uri(service.Server + "/api/rest/Document?a=DOWNLOAD&r=" + sitePlan.ID), target);

            Assert.Equal("site plan drawing", File.ReadAllText(target));
            File.Delete(target);
        }

        /// <summary>
        /// time is static and counts milliseconds; the finally blocks restore it to 15 * 60 * 1000
        /// = 900000, which is fifteen minutes.
        /// </summary>
        static readonly FieldInfo time = typeof(LoginRefreshTimer).GetField("time", BindingFlags.NonPublic | BindingFlags.Static);
        static readonly FieldInfo refreshServer = typeof(LoginRefreshTimer).GetField("Server", BindingFlags.NonPublic | BindingFlags.Instance);

        [Fact]
        public void KeepAlive()
        {
            string before = network.getCookie();
            // A 200 ms interval gives about five refresh attempts during the one-second sleep.
            time.SetValue(null, 200);
            // While the service can't be reached, each refresh fails and the next is still due.
            refreshServer.SetValue(LoginRefreshTimer.Instance, "http://127.0.0.1:" + ServiceFixture.FreePort());
            LoginRefreshTimer.Instance.resetTimer();
            try
            {
                // The refreshes in this second all go to the dead port and fail.
                Thread.Sleep(1000);
                refreshServer.SetValue(LoginRefreshTimer.Instance, service.Server);
                // Polls in 100 ms steps, at most 100 times, or 10000 ms, until a refresh against
                // the live server changes the cookie.
                for (int waited = 0; network.getCookie() == before && waited < 10000; waited += 100)
                    Thread.Sleep(100);
            }
            finally
            {
                time.SetValue(null, 15 * 60 * 1000);
                // Restarts the timer so it picks up the restored interval instead of refreshing
                // every 200 ms in later tests.
                LoginRefreshTimer.Instance.resetTimer();
            }
            // A changed cookie shows that refreshing recovered after the failures, and getProjects
            // shows the new session works.
            Assert.NotEqual(before, network.getCookie());
            Assert.NotEmpty(network.getProjects());
        }

        [Fact]
        public void LogOffWhileTheSessionIsRefreshed()
        {
            // Port 0 lets the system pick a free port. The listener accepts a connection and then
            // sends nothing, so a refresh hangs until the connection is closed.
            TcpListener slowService = new TcpListener(IPAddress.Loopback, 0);
            slowService.Start();
            refreshServer.SetValue(LoginRefreshTimer.Instance, "http://127.0.0.1:" + ((IPEndPoint)slowService.LocalEndpoint).Port);
            time.SetValue(null, 50);
            try
            {
                LoginRefreshTimer.Instance.resetTimer();
                // Blocks until the timer's first refresh, due after 50 ms, connects.
                using (TcpClient refresh = slowService.AcceptTcpClient())
                {
                    bool answered = false;
                    // After 500 ms this sets answered and then closes the connection, which ends
                    // the hanging refresh.
                    Task answer = Task.Delay(500).ContinueWith(_ => { answered = true; refresh.Close(); });
                    // logOff has to wait for the refresh in progress. Had it returned sooner,
                    // answered would still be false.
                    GarsazaModelTests.ModelWithoutConstructor().logOff();
                    // The refresh ended before the timer was disposed, so it did not run on into it.
                    Assert.True(answered);
                    // Makes sure the task has closed the connection before the using block
                    // disposes it.
                    answer.Wait();
                }
            }
            finally
            {
                slowService.Stop();
                time.SetValue(null, 15 * 60 * 1000);
                // The fixture's logon restores both the session and the timer's server, which this
                // test pointed at the listener.
                service.LogOn();
            }
        }
    }
}
