/*
 * Sends every file found in a temp folder to the server one at a time, then asks the server to
 * link them. The file list is taken once in the constructor, and index advances in each Completed
 * event, which starts the next upload with a new WebClient. After the last file,
 * uploadFilesSecondPart gets the main and new file names, the overwrite map and the target IDs.
 * exit stays false only when every file was sent and linked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;

namespace Plugin
{
    /// <summary>
    /// Interaction logic for UploadProgress.xaml
    /// </summary>
    public partial class UploadProgress : Window
    {
        private string mainFileName;
        private string newFileName;
        private string tempFolder;
        private Dictionary<string, int> overwrites;
        private int parentID;
        private int projectID;
        public bool exit;
        private WebClient webClient;
        private string[] files;
        private int index;
        private bool finish;

        public UploadProgress(string mainFileName, string newFileName, string tempFolder, Dictionary<string, int> overwrites, int parentID, int projectID)
        {
            InitializeComponent();
            this.mainFileName = mainFileName;
            this.newFileName = newFileName;
            this.tempFolder = tempFolder;
            this.overwrites = overwrites;
            this.parentID = parentID;
            this.projectID = projectID;
            // Only files present now are sent; with none, startUploading returns at once and the
            // linking step never runs.
            this.files = Directory.GetFiles(tempFolder);

            this.Activated += startUploading;
        }

        public void startUploading(object sender = null, EventArgs e = null)
        {
            this.Activated -= startUploading;
            // Guards against an index past the end, as with an empty folder.
            if ((files.Length - 1) < index)
                return;

            string filepath = files[index];

            this.uploading.Content = "Uploading (" + (index + 1) + "/" + files.Length + ") : " + Path.GetFileName(filepath);

            string url = GarsazaModel.Instance.getServer()
                                + "/api/servlet.gupld";
            webClient = new WebClient();
            webClient.Headers["User-Agent"] = "Garsaza-Plugin";
            webClient.Headers.Add(HttpRequestHeader.Cookie, Network.Instance.getCookie());

            webClient.UploadFileCompleted += new UploadFileCompletedEventHandler(this.Completed);
            webClient.UploadProgressChanged += new UploadProgressChangedEventHandler(this.ProgressChanged);
            webClient.UploadFileAsync(new Uri(url), "POST", filepath);
        }

        private void ProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            this.ProgressBar.Value = e.ProgressPercentage;
        }

        private void Completed(object sender, UploadFileCompletedEventArgs e)
        {
            // Once linking has begun, any later completion is ignored, so linking runs at most
            // once. A cancelled upload returns here because the cancel path closes the window
            // itself.
            if (finish || e.Cancelled)
                return;
            // A file that failed to send ends the run; nothing is linked.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Error", MessageBoxButton.OK);
                this.exit = true;
                this.Close();
                return;
            }

            index++;
            // With three files, for example, index reaches 3 after the third success and the run
            // moves on to linking.
            if(files.Length > index)
            {
                startUploading();
                return;
            }
            finish = true;
            this.uploading.Content = "Linking files on Garsaza";
            try
            {
                Network.Instance.uploadFilesSecondPart(mainFileName, newFileName, tempFolder, overwrites, parentID, projectID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
                this.exit = true;
                this.Close();
                return;
            }
            // Detaching Closing keeps exit false and skips cancelling the finished client.
            this.Closing -= Window_Closing;
            this.Close();
        }


        /// <summary>
        /// Closing the window, also from its title bar, cancels the file being sent, so no later
        /// file is sent or linked.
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
