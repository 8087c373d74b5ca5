/*
 * Downloads a set of server documents one after another into a folder and shows a progress bar.
 * The dictionary maps each target file name to the document ID used in the request, and its keys
 * are fixed in an array at construction. index walks that array as each Completed event starts the
 * next download with a new WebClient that carries the session cookie. A failure or cancel deletes
 * every target file and sets exit, which stays false only after all files arrive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;

namespace Plugin
{
    /// <summary>
    /// Interaction logic for DownloadProgress.xaml
    /// </summary>
    public partial class DownloadProgress : Window
    {
        private Dictionary<string, int> fileDictionary;
        public bool exit;
        private WebClient webClient;
        private string filesFolder;
        private String[] keys;
        private int index;

        public DownloadProgress(Dictionary<string, int> fileDictionary, string filesFolder)
        {
            InitializeComponent();
            this.fileDictionary = fileDictionary;
            this.filesFolder = filesFolder;
            // The first download starts when the window is first activated; startDownload removes
            // the handler so later activations don't restart it.
            this.Activated += new System.EventHandler(startDownload);
            keys = fileDictionary.Keys.ToArray();
            this.Closing += Window_Closing;
        }

        public void startDownload(object sender = null, EventArgs e = null)
        {
            this.Activated -= startDownload;
            try
            {
                string url = GarsazaModel.Instance.getServer()
                                + "/api/rest/Document?a=DOWNLOAD&r="
                                + this.fileDictionary[keys[index]];

                // The label counts from one, so index 0 of 3 keys shows (1/3).
                this.downloading.Content = "Downloading (" + (index+1) + "/" + keys.Length + ") : " + keys[index];

                webClient = new WebClient();
                webClient.Headers["User-Agent"] = "Garsaza-Plugin";
                webClient.Headers.Add(HttpRequestHeader.Cookie, Network.Instance.getCookie());

                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(this.Completed);
                webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.ProgressChanged);

                // A name that resolves outside the target folder throws here, so the catch shows
                // it and closes the window before any request is sent.
                string filename = resolveTarget(keys[index]);
                if (filename == null)
                    throw new InvalidOperationException("Invalid file name: " + keys[index]);
                webClient.DownloadFileAsync(new Uri(url), filename);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
                this.Close();
                return;
            }
        }

        private void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.ProgressBar.Value = e.ProgressPercentage;
        }

        private void Completed(object sender, AsyncCompletedEventArgs e)
        {
            // On cancel or a failed download, every target file is deleted, including ones
            // already finished.
            if (e.Cancelled || e.Error != null)
            {
                foreach (String i in keys)
                {
                    string file = resolveTarget(i);
                    if (file != null && File.Exists(file))
                        File.Delete(file);
                }
                this.exit = true;
                // The cancel button closes the window itself; a failure is shown and ends the run.
                if (e.Error != null)
                {
                    MessageBox.Show(e.Error.Message, "Error", MessageBoxButton.OK);
                    this.Close();
                }
                return;
            }
            // The run moves to the next key only after a success, so a failed file is never
            // skipped.
            index++;
            if (keys.Length > index)
            {
                startDownload();
                return;
            }
            // Detaching Closing before closing keeps exit false and skips cancelling the finished
            // client.
            this.Closing -= Window_Closing;
            this.Close();
        }

        private string resolveTarget(string name)
        {
            // An empty or null folder means the current directory.
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(filesFolder) ? "." : filesFolder);
            string full = Path.GetFullPath(Path.Combine(baseDir, name));
            // For folder C:\out, name a.dwg resolves to C:\out\a.dwg and is returned, while
            // ..\a.dwg becomes C:\a.dwg and gives null. The trailing separator in the prefix also
            // rejects a sibling such as C:\out2\a.dwg.
            string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
            if (!full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return null;
            return full;
        }

        /// <summary>
        /// Closing the window, also from its title bar, cancels the download in progress.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            this.webClient.CancelAsync();
            this.exit = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.webClient.CancelAsync();
            this.exit = true;
            this.Close();
        }
    }
}
