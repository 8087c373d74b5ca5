/*
 * Keeps one shared object for login state and connection settings, and wraps the drawing saves and
 * opens that the upload and download commands use. The first read of Instance builds it. The
 * constructor loads the stored settings, resets and reloads them if loading throws, and then takes
 * the Network singleton. saveSettings updates the fields and the profile together, while
 * getSettings copies the profile back into the fields. saveDWG returns a path to a file on disk
 * for the upload, and openDWG makes a downloaded drawing the active document.
 */
using System;
using System.Windows;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Microsoft.Win32;

namespace Plugin
{
    /// <summary>
    /// Singleton that holds the login state and the settings kept in the current AutoCAD user
    /// profile under the "Garsaza" subsection.
    /// </summary>
    class GarsazaModel
    {
        /// <summary>
        /// Set on the first read of Instance and kept for the life of the process.
        /// </summary>
        private static GarsazaModel instance;

        /// <summary>
        /// Public, so other code can set it directly; logOff is the only shown code that clears it.
        /// </summary>
        public bool loggedOn;
        private string username;
        private string password;
        /// <summary>
        /// Default used until settings are loaded, and kept when the profile has no stored section.
        /// </summary>
        private string server = "https://my.cloudshare.example";
        /// <summary>
        /// Becomes true once settings have been read from or written to the profile.
        /// </summary>
        private bool saved = false;
        private bool proxyChecked = false;
        private Network network;

        public bool isLoggedOn()
        {
            return loggedOn;
        }

        public string getUsername()
        {
            return username;
        }

        public string getPassword()
        {
            return password;
        }

        public bool getProxyChecked()
        {
            return proxyChecked;
        }

        public string getServer()
        {
            return server;
        }

        public bool isSaved()
        {
            return saved;
        }

        /// <summary>
        /// Private, so Instance is the only way to get the object.
        /// </summary>
        private GarsazaModel()
        {
            try
            {
                getSettings();
            }
            catch (System.Exception)
            {
                MessageBox.Show("Something went wrong loading your credentials, they will be cleared.", "Error", MessageBoxButton.OK);
                // Overwrites the stored section with empty credentials, the default server and
                // proxy off, then reads it back so the fields and the profile agree.
                saveSettings("", "", "https://my.cloudshare.example", false);
                getSettings();
            }
            network = Network.Instance;
        }

        /// <summary>
        /// Built on the first read; later reads return the same object.
        /// </summary>
        public static GarsazaModel Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GarsazaModel();
                }
                return instance;
            }
        }
        /// <summary>
        /// The fields are assigned before the profile is opened, so they keep the new values even
        /// if writing fails.
        /// </summary>
        public void saveSettings(String Username, String Password, String Server, bool proxyChecked)
        {
            username = Username;
            password = Password;
            server = Server;
            this.proxyChecked = proxyChecked;
            //Create settings
            using (IConfigurationSection settings = Autodesk.AutoCAD.ApplicationServices.Core.Application.UserConfigurationManager.OpenCurrentProfile())
            {
                using (IConfigurationSection settingsSection = settings.CreateSubsection("Garsaza"))
                {
                    settingsSection.WriteProperty("Username", Username as object);
                    // Only the password passes through Crypto.Encrypt, and getSettings reverses it
                    // with Crypto.Decrypt.
                    settingsSection.WriteProperty("Password", Crypto.Encrypt(Password) as object);
                    settingsSection.WriteProperty("Server", Server as object);
                    // Convert.ToString gives "True" or "False", and getSettings compares the
                    // stored text with "True" exactly.
                    settingsSection.WriteProperty("proxyChecked", Convert.ToString(proxyChecked) as object);
                    saved = true;
                }
            }
        }
        /// <summary>
        /// Leaves the fields unchanged when the profile has no "Garsaza" subsection, so saved
        /// stays false on a first run.
        /// </summary>
        public void getSettings()
        {
            //Read settings
            using (IConfigurationSection settings = Autodesk.AutoCAD.ApplicationServices.Core.Application.UserConfigurationManager.OpenCurrentProfile())
            {
                if (settings.ContainsSubsection("Garsaza"))
                {
                    using (IConfigurationSection settingsSection = settings.OpenSubsection("Garsaza"))
                    {
                        username = settingsSection.ReadProperty("Username", "") as string;
                        password = Crypto.Decrypt(settingsSection.ReadProperty("Password", "") as string);
                        // A missing Server entry falls back to the default address.
                        server = settingsSection.ReadProperty("Server", @"https://my.cloudshare.example") as string;
                        string proxyCheckedText = settingsSection.ReadProperty("proxyChecked", "False") as string;
                        proxyChecked = proxyCheckedText.Equals("True");
                        saved = true;
                    }
                }
            }
        }
        /// <summary>
        /// Clears the flag and stops the refresh timer; the stored credentials stay in place.
        /// </summary>
        public void logOff()
        {
            loggedOn = false;
            LoginRefreshTimer.Instance.stop();
        }

        public void openDWG(String fileLocation)
        {
            // false opens the drawing for writing, not read-only.
            Document document = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.Open(fileLocation, false);
            // Activation is switched on if it was off, because the drawing is made the active one
            // right after.
            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivationEnabled == false)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivationEnabled = true;
            }
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument = document;
        }

        public String saveDWG()
        {
            Document document = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            string filename = document.Name;
            //if dwgtitled system variable is '0', for the 'DWGTITLED' system variable see https://knowledge.autodesk.com/search-result/caas/CloudHelp/cloudhelp/2016/ENU/AutoCAD/files/GUID-EC2CD164-00C0-4F34-B215-F5415A607045-htm.html
            if (Convert.ToInt16(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("DWGTITLED")) == 0)
            {
                // Configure save file dialog box
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.Filter = "DWG files (*.dwg)|*.dwg";
                dlg.FilterIndex = 2;
                dlg.RestoreDirectory = true;

                // Show save file dialog box
                Nullable<bool> result = dlg.ShowDialog();

                // Process save file dialog box results 
                if (result == true && dlg.FileName != null)
                {
                    // Save Document
                    filename = dlg.FileName;
                    // Untitled drawing: it is saved under the chosen name and that real file is
                    // returned; if the dialog is cancelled, control falls through to the final
                    // empty-string return.
                    document.Database.SaveAs(filename, false, DwgVersion.AC1032, document.Database.SecurityParameters);
                    return filename;
                }
            }
            else
            {
                // Queues a quick save of the titled drawing on the command line; the copy below is
                // written from the open database separately.
                document.SendStringToExecute("_QSAVE ", true, false, false);

                //get path form file.
                string filePath = HostApplicationServices.Current.FindFile(document.Name, document.Database, FindFileHint.Default);

                //using system.io.file.copy() doesn't work because the file is being used and can't even be copied.

                string tempPath = System.IO.Path.GetTempPath() + System.IO.Path.GetFileName(filePath);
                // Writes a copy into the temp folder and returns that path. Example: a drawing at
                // D:\Jobs\plan.dwg gives the temp folder path plus "plan.dwg".
                document.Database.SaveAs(tempPath, false, DwgVersion.AC1032, document.Database.SecurityParameters);
                return tempPath;
            }
            return "";
        }

        /// <summary>
        /// Changes only the value in memory; the profile keeps the old server until saveSettings
        /// runs.
        /// </summary>
        internal void setServer(string Server)
        {
            server = Server;
        }
    }
}
