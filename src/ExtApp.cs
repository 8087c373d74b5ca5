/*
 * Adds an application-menu entry and a quick-access toolbar drop-down to AutoCAD, each offering
 * download, upload, online project, website and log off, and defines the commands those entries
 * run. Initialize arms two one-shot handlers, one for the menu's Opening event and one for the
 * first Idle event. Each handler unsubscribes itself and builds its UI, and an Id check keeps a
 * second copy from being added. Opening or closing a drawing re-arms both handlers. Buttons reach
 * the static command methods through AutoCADCommandHandler, while the download and upload commands
 * chain modal windows, stop when a window's exit flag is set, and lean on the GarsazaModel and
 * Network singletons for login state, file handling and server queries.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Windows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autodesk.AutoCAD.Runtime;
using static Plugin.Network;

namespace Plugin
{
    /// <summary>
    /// AutoCAD calls Initialize when the assembly loads and Terminate when it unloads, through
    /// IExtensionApplication.
    /// </summary>
    public class ExtApp : IExtensionApplication
    {
        //Add ribbon content
        private const string appText = "Galrelor 24/7";
        private const string appDesc = "Connect with Galrelor 24/7";
        /// <summary>
        /// Icon paths are relative and are resolved by GetIcon against the folder that holds this
        /// assembly.
        /// </summary>
        public const string smallGarsaza = "ico16/app_icon.ico";
        private const string largeGarsaza = "ico32/app_icon.ico";
        public const string smallUpload = "ico16/chapooupload.ico";
        private const string largeUpload = "ico32/chapooupload.ico";
        public const string smallDownload = "ico16/chapoodownload.ico";
        private const string largeDownload = "ico32/chapoodownload.ico";
        public const string smallWeb = "ico16/chapooweb.ico";
        private const string largeWeb = "ico32/chapooweb.ico";
        public const string smallMyGarsaza = "ico16/chapooproject.ico";
        private const string largeMyGarsaza = "ico32/chapooproject.ico";
        private const string smallLogOff = "ico16/transparant.ico";
        private const string largeLogOff = "ico32/transparant.ico";
        public const string smallFolder = "ico16/folder.ico";
        public const string smallOpenFolder = "ico16/folder_open.ico";
        public const string smallLink = "ico16/link.ico";
        public const string loginCmd = "_.CHAPOOLOGIN";
        public const string uploadCmd = "_.CHAPOOUPLOAD";
        public const string downloadCmd = "_.CHAPOODOWNLOAD";
        public const string webCmd = "_.CHAPOOWEB";
        public const string myGarsazaCmd = "_.CHAPOOPROJECT";
        public const string logOffCmd = "_.CHAPOOLOGOFF";

        /// <summary>
        /// The document events route to the two Initialize overloads below, so the same one-shot
        /// handlers are armed again each time a drawing is opened or closed.
        /// </summary>
        public void Initialize()
        {
            //This is called every-time a new image is opened, an event is added to do the AddStandardItem call once.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentCreated += Initialize;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentDestroyed += Initialize;

            //This is done after autocad has finished initialising, to overwrite the toab changes autocad does on load.
            ComponentManager.ApplicationMenu.Opening += ApplicationMenu_Opening;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle += Application_OnIdle;
        }

        /// <summary>
        /// Runs when a drawing closes; if the menu entry or toolbar button already exists, the
        /// re-armed handlers just return after their Id check.
        /// </summary>
        private void Initialize(object sender, DocumentDestroyedEventArgs e)
        {
            //This is done after autocad has finished initialising, to overwrite the toab changes autocad does on load.
            ComponentManager.ApplicationMenu.Opening += ApplicationMenu_Opening;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle += Application_OnIdle;
        }

        /// <summary>
        /// Runs when a drawing is created or opened, with the same re-arming and the same Id guard
        /// as the overload above.
        /// </summary>
        private void Initialize(object sender, DocumentCollectionEventArgs e)
        {
            //This is done after autocad has finished initialising, to overwrite the toab changes autocad does on load.
            ComponentManager.ApplicationMenu.Opening += ApplicationMenu_Opening;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle += Application_OnIdle;
        }

        /// <summary>
        /// Removes handlers that are still armed so they cannot run after unload.
        /// </summary>
        public void Terminate()
        {
            ComponentManager.ApplicationMenu.Opening -= ApplicationMenu_Opening;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle -= Application_OnIdle;
        }

        void Application_OnIdle(object sender, EventArgs e)
        {
            // Idle fires again and again, so unsubscribing first makes this build the toolbar
            // button only on the first idle after arming.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle -= Application_OnIdle;
            AddQuickAccessToolbarItem();
        }

        void ApplicationMenu_Opening(object sender, EventArgs e)
        {
            // Unsubscribing first means the menu is built just before the menu is first shown
            // after arming, and not on every opening.
            ComponentManager.ApplicationMenu.Opening -= ApplicationMenu_Opening;
            AddApplicationMenu();
        }

        private void AddApplicationMenu()
        {
            //Check for existing Garsaza menu and do not add if present
            ApplicationMenu appMenu = ComponentManager.ApplicationMenu;
            // return if app Menu doesn't exist..
            if (appMenu != null)
            {
                // Id "mi" marks the entry built below, so finding it means an earlier call already
                // added it and re-arming never duplicates the menu.
                foreach (RibbonItem item in appMenu.MenuContent.Items)
                {
                    if (item.Id == "mi")
                    {
                        return;
                    }
                }
            }

            if (appMenu != null && appMenu.MenuContent != null)
            {
                // The top entry gets no CommandHandler, so it only serves as the container for the
                // five sub-items added below in the order shown.
                ApplicationMenuItem apps = new ApplicationMenuItem();
                apps.IsSplit = false;

                // Adding main menu functionality
                apps.Text = appText;
                apps.Description = appDesc;
                apps.LargeImage = GetIcon(largeGarsaza);
                apps.Id = "mi";

                // Adding the download to the menu 

                ApplicationMenuItem downloadMenuItem = new ApplicationMenuItem();
                downloadMenuItem.Text = "Download";
                downloadMenuItem.Description = "Download a .dwg file from Galrelor 24/7";
                downloadMenuItem.LargeImage = GetIcon(largeDownload);
                // Each sub-item runs the same static method as the matching typed command; no
                // executable check is passed, so CanExecute always returns true and the item stays
                // enabled.
                downloadMenuItem.CommandHandler = new AutoCADCommandHandler(garsazaDownload);
                downloadMenuItem.Id = "miDownload";

                // Adding the download to the submenu

                apps.Items.Add(downloadMenuItem);

                // Adding the upload to the menu 

                ApplicationMenuItem uploadMenuItem = new ApplicationMenuItem();
                uploadMenuItem.Text = "Upload";
                uploadMenuItem.Description = "Upload a .dwg file to Galrelor 24/7";
                uploadMenuItem.LargeImage = GetIcon(largeUpload);
                uploadMenuItem.CommandHandler = new AutoCADCommandHandler(garsazaUpload);
                uploadMenuItem.Id = "miUpload";

                // Adding the upload to the submenu

                apps.Items.Add(uploadMenuItem);

                // Adding the my Garsaza to the menu

                ApplicationMenuItem myGarsazaMenuItem = new ApplicationMenuItem();
                myGarsazaMenuItem.Text = "Galrelor 24/7 Online";
                myGarsazaMenuItem.Description = "Go to your Galrelor 24/7 Project online";
                myGarsazaMenuItem.LargeImage = GetIcon(largeMyGarsaza);
                myGarsazaMenuItem.CommandHandler = new AutoCADCommandHandler(garsazaProject);
                myGarsazaMenuItem.Id = "miMyGarsaza";

                // Adding the my Garsaza to the submenu

                apps.Items.Add(myGarsazaMenuItem);

                //Adding the web to the submenu
                ApplicationMenuItem garsazaWebMenuItem = new ApplicationMenuItem();
                garsazaWebMenuItem.Text = "Galrelor 24/7 website";
                garsazaWebMenuItem.Description = "Go to the Galrelor 24/7 website";
                garsazaWebMenuItem.LargeImage = GetIcon(largeWeb);
                garsazaWebMenuItem.CommandHandler = new AutoCADCommandHandler(garsazaWeb);
                garsazaWebMenuItem.Id = "miGarsazaWeb";

                // adding the web to the submenu

                apps.Items.Add(garsazaWebMenuItem);



                // Adding log off button

                ApplicationMenuItem logOffMenuItem = new ApplicationMenuItem();
                logOffMenuItem.Text = "Log off";
                logOffMenuItem.Description = "log off your account";
                logOffMenuItem.LargeImage = GetIcon(largeLogOff);
                logOffMenuItem.CommandHandler = new AutoCADCommandHandler(garsazaLogoff);
                logOffMenuItem.Id = "miLogOff";

                // Adding log off to the submenu

                apps.Items.Add(logOffMenuItem);

                // Adding Garsaza to the application menu

                appMenu.MenuContent.Items.Add(apps);
            }
        }

        /// <summary>
        /// Builds the toolbar drop-down; it mirrors the menu, except that the upload button is
        /// enabled only while a drawing is open.
        /// </summary>
        private void AddQuickAccessToolbarItem()
        {
            Autodesk.Windows.ToolBars.QuickAccessToolBarSource qatbs = ComponentManager.QuickAccessToolBar;
            if (qatbs != null)
            {
                foreach (Autodesk.Windows.RibbonItem item in qatbs.Items)
                {
                    // Id "rsb" marks the button built below, so an existing one stops a second
                    // copy on later idle events.
                    if (item.Id == "rsb")
                    {
                        return;
                    }
                }
            }

            if (qatbs != null)
            {
                // Asked each time the ribbon checks the upload entry, so its enabled state follows
                // drawings opened or closed later.
                Func<bool> hasActiveDocument = () => Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null;

                RibbonSplitButton rsb = new RibbonSplitButton();
                rsb.Image = GetIcon(smallGarsaza);
                // Keeps the button showing its own icon and text instead of taking over those of
                // the last chosen sub-item.
                rsb.IsSynchronizedWithCurrentItem = false;
                // The split button carries no command of its own; the five buttons added to it
                // carry the actions.
                rsb.IsSplit = false;
                rsb.Id = "rsb";
                rsb.ShowText = false;
                rsb.Text = "Galrelor 24/7 Connect";

                // Add download to rsb

                RibbonButton downloadButton = new RibbonButton();
                // These inner Ids only label the buttons; the duplicate check looks only at the
                // outer "rsb" Id.
                downloadButton.Id = "Download";
                downloadButton.Text = "Download...";
                downloadButton.LargeImage = GetIcon(smallDownload);
                downloadButton.CommandHandler = new AutoCADCommandHandler(garsazaDownload);
                rsb.Items.Add(downloadButton);

                // Add Upload to rsb

                RibbonButton uploadButton = new RibbonButton();
                uploadButton.Id = "Upload";
                uploadButton.Text = "Upload...";
                uploadButton.LargeImage = GetIcon(smallUpload);
                // The only entry built with the active-document check as its executable state.
                uploadButton.CommandHandler = new AutoCADCommandHandler(garsazaUpload, hasActiveDocument);
                rsb.Items.Add(uploadButton);

                // Add my Garsaza to rsb

                RibbonButton myGarsazaButton = new RibbonButton();
                myGarsazaButton.Id = "myGarsaza";
                myGarsazaButton.Text = "Galrelor 24/7 Online...";
                myGarsazaButton.LargeImage = GetIcon(smallMyGarsaza);
                myGarsazaButton.CommandHandler = new AutoCADCommandHandler(garsazaProject);
                rsb.Items.Add(myGarsazaButton);

                // Add Garsaza web to rsb

                RibbonButton garsazaWebButton = new RibbonButton();
                garsazaWebButton.Id = "Garsaza Website";
                garsazaWebButton.Text = "Galrelor 24/7 Website...";
                garsazaWebButton.LargeImage = GetIcon(smallWeb);
                garsazaWebButton.CommandHandler = new AutoCADCommandHandler(garsazaWeb);
                rsb.Items.Add(garsazaWebButton);

                // Add Log off to rsb

                RibbonButton logOffButton = new RibbonButton();
                logOffButton.Id = "logOff";
                logOffButton.Text = "Log off...";
                logOffButton.LargeImage = GetIcon(smallLogOff);
                logOffButton.CommandHandler = new AutoCADCommandHandler(garsazaLogoff);
                rsb.Items.Add(logOffButton);

                // Add R S B to QATB

                qatbs.AddStandardItem(rsb);
            }
        }

        //method to get an icon from the folder location given
        public static ImageSource GetIcon(string ico)
        {
            // Example: "ico16/folder.ico" becomes the assembly's folder plus "\ico16/folder.ico".
            var folderLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\" + ico;
            if (File.Exists(folderLocation))
            {
                // BitmapCacheOption.OnLoad decodes the frame now, as the stream is disposed before
                // the icon is drawn.
                using (Stream stream = new FileStream(folderLocation, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Only the first frame is returned, even when the .ico file holds several
                    // images.
                    IconBitmapDecoder bitmapDecoder = new IconBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    ImageSource icon = bitmapDecoder.Frames[0];
                    return icon;
                }
            }
            else
            {
                // A missing file yields null instead of an exception, and the menu and toolbar
                // code assigns that value as it is.
                return null;
            }
        }

        //----------Garsaza commands------

        //log in command
        [CommandMethod("CHAPOOLOGON")]
        public static void garsazaLogon()
        {
            //Check if already logged on
            if (!GarsazaModel.Instance.isLoggedOn())
            {
                // The modal window blocks until it closes; callers read isLoggedOn again to learn
                // whether the login worked.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(new LogonWindow(""));
            }
        }

        //log off command
        [CommandMethod("CHAPOOLOGOFF")]
        public static void garsazaLogoff()
        {
            // When no one is logged on, nothing happens and no message is shown.
            if (GarsazaModel.Instance.isLoggedOn())
            {
                GarsazaModel.Instance.logOff();
                System.Windows.Forms.MessageBox.Show("You have successfully logged off.", "Log Off", MessageBoxButtons.OK);
            }
        }

        //download command
        [CommandMethod("CHAPOODOWNLOAD")]
        public static void garsazaDownload()
        {
            //check if logged on
            garsazaLogon();
            // garsazaLogon does not report its outcome, so the state is read again here; a
            // cancelled login ends the command.
            if (!GarsazaModel.Instance.isLoggedOn())
            {
                return;
            }

            // The window is modal, so the name and IDs below are read only after it closes, and
            // exit set to true ends the command.
            DownloadWindow downloadWindow = new DownloadWindow();
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(downloadWindow);
            if (downloadWindow.exit)
            {
                return;
            }
            String selected = downloadWindow.FileName;
            int selectedDocumentID = downloadWindow.DocumentID;
            int folderID = downloadWindow.FolderID;

            String newFileName = "";
            String newFileLocation = "";
            Dictionary<String, int> downloadFiles = new Dictionary<string, int>();

            //show savefiledialog, then downloadwindow, then downloadselect and downloadprogress
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "DWG files (*.dwg)|*.dwg";
            dlg.FilterIndex = 2;
            dlg.RestoreDirectory = true;
            dlg.FileName = selected; //this sets the default filename, it is still used to find the extension to add.

            // Show save file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            // Process save file dialog box results 
            if (!(result == true))
            {
                return;
            }
            if (dlg.FileName == null)
            {
                return;
            }
            // Example: "C:\Work\plan_v2.dwg" gives newFileName "plan_v2.dwg" and newFileLocation
            // "C:\Work".
            string newFileFullPath = dlg.FileName;
            newFileName = Path.GetFileName(newFileFullPath);
            newFileLocation = Path.GetDirectoryName(newFileFullPath);

            try
            {
                // Builds a map from file name to document ID holding every linked file plus the
                // chosen drawing; Dictionary.Add throws on a repeated name, and the catch then
                // shows that message and ends the command.
                List<JSONobjects.Document> linkedFiles = Network.Instance.getLinkedFiles(folderID, selectedDocumentID);
                downloadFiles = new Dictionary<string, int>();
                foreach (JSONobjects.Document item in linkedFiles)
                {
                    downloadFiles.Add(item.Name, item.ID);
                }
                downloadFiles.Add(selected, selectedDocumentID);
            }
            catch (System.Exception e)
            {
                System.Windows.MessageBox.Show(e.Message, "Error", System.Windows.MessageBoxButton.OK);
                return;
            }

            // The same dictionary instance goes to the window, and the checks below read it after
            // the window closes.
            DownloadSelect downloadSelect = new DownloadSelect(downloadFiles);
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(downloadSelect);
            if (downloadSelect.exit)
            {
                return;
            }

            // Re-keys the chosen drawing under the name given in the save dialog. Example:
            // selected "plan.dwg" saved as "plan_v2.dwg" turns {plan.dwg: 42} into {plan_v2.dwg:
            // 42}. If the new name is already a key, as when the name was kept, nothing changes.
            if (!downloadFiles.ContainsKey(newFileName) && downloadFiles.ContainsKey(selected))
            {
                downloadFiles[newFileName] = downloadFiles[selected];
                downloadFiles.Remove(selected);
            }

            // An empty map leaves nothing to fetch, so the command stops before any download
            // window opens.
            if (downloadFiles.Count == 0)
            {
                System.Windows.MessageBox.Show("No download files were selected", "Error", System.Windows.MessageBoxButton.OK);
                return;
            }
            try
            {
                // Every remaining entry is handed over together with the folder chosen in the save
                // dialog; an exception from the window is shown and ends the command.
                DownloadProgress downloadProgress = new DownloadProgress(downloadFiles, newFileLocation);
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(downloadProgress);
                if (downloadProgress.exit)
                {
                    return;
                }
            }
            catch (System.Exception e)
            {
                System.Windows.MessageBox.Show(e.Message, "Error", System.Windows.MessageBoxButton.OK);
                return;
            }

            // Only the main drawing is opened, at the path chosen in the save dialog, and a
            // failure while opening is reported without rethrowing.
            if (File.Exists(Path.Combine(newFileLocation, newFileName)))
            {
                try
                {
                    GarsazaModel.Instance.openDWG(Path.Combine(newFileLocation, newFileName));
                }
                catch (System.Exception e)
                {
                    System.Windows.MessageBox.Show(e.Message, "Error", System.Windows.MessageBoxButton.OK);
                }
            }
            else
            {
                System.Windows.MessageBox.Show("The file you are trying to open does not exist.","Error",System.Windows.MessageBoxButton.OK);
            }
        }

        //upload command
        [CommandMethod("CHAPOOUPLOAD")]
        public static void garsazaUpload()
        {
            // The toolbar button is greyed out when no drawing is open, but the typed command can
            // still run then, so it needs this check.
            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument == null)
            {
                return;
            }
            // The drawing is saved before login is asked for; saveDWG returns an empty string when
            // naming an untitled drawing is cancelled.
            string file = GarsazaModel.Instance.saveDWG();
            if (file == "")
            {
                return;
            }
            //Check if logged on
            garsazaLogon();
            if (!GarsazaModel.Instance.isLoggedOn())
            {
                return;
            }

            // The window gets the saved path and hands back a file name and a temporary directory
            // whose files are checked below.
            CreateUploadWindow createUploadWindow = new CreateUploadWindow(file);
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(createUploadWindow);
            if (createUploadWindow.exit)
            {
                return;
            }
            // From here on, every return deletes the temporary directory and its contents before
            // leaving, and the normal end does the same.
            string selected = createUploadWindow.fileName;
            string temporaryDirectory = createUploadWindow.tempDirectory;
            //check if there are any files here
            if (Directory.GetFiles(temporaryDirectory).Length == 0)
            {
                System.Windows.MessageBox.Show("No upload files were selected", "Error", System.Windows.MessageBoxButton.OK);
                Directory.Delete(temporaryDirectory, true);
                return;
            }

            UploadWindow uploadWindow = new UploadWindow(temporaryDirectory, selected);
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(uploadWindow);
            if (uploadWindow.exit)
            {
                Directory.Delete(temporaryDirectory, true);
                return;
            }
            // These values feed both the overwrite check and the upload window below.
            string newFile = uploadWindow.newFileName;
            int projectParent = uploadWindow.parentID;
            int projectID = uploadWindow.projectID;

            //Check overwritten files
            Dictionary<string, int> overwrite;
            try
            {
                // Returns name-to-ID entries that the warning below treats as files to be
                // overwritten; a failure is shown, the directory is removed and the command ends.
                overwrite = Network.Instance.getOverwrites(selected, newFile, temporaryDirectory, projectParent);
            }
            catch (System.Exception e)
            {
                System.Windows.MessageBox.Show(e.Message, "Error", System.Windows.MessageBoxButton.OK);
                Directory.Delete(temporaryDirectory, true);
                return;
            }
            // Confirmation is asked only when the map is not empty; Cancel aborts, and OK passes
            // the same map on to the upload.
            if (overwrite.Count != 0)
            {
                DialogResult overwriteDialog = MessageBox.Show("Files will be overwritten?", "Warning", MessageBoxButtons.OKCancel);
                if (overwriteDialog == System.Windows.Forms.DialogResult.Cancel)
                {
                    Directory.Delete(temporaryDirectory, true);
                    return;
                }
            }

            // Gets every value gathered above, and the success message appears only when exit
            // stays false.
            UploadProgress uploadProgress = new UploadProgress(selected, newFile, temporaryDirectory, overwrite, projectParent, projectID);
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(uploadProgress);
            if (uploadProgress.exit)
            {
                MessageBox.Show("The upload was canceled", "", MessageBoxButtons.OK);
                Directory.Delete(temporaryDirectory, true);
                return;
            }

            Directory.Delete(temporaryDirectory, true);

            System.Windows.Forms.MessageBox.Show("The upload was successfull", "", MessageBoxButtons.OK);
        }

        //garsaza web command
        [CommandMethod("CHAPOOWEB")]
        public static void garsazaWeb()
        {
            // Passes the fixed web address to the shell, which opens it with the default handler
            // for that address.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("www.cloudshare.example/"));
        }

        //my garsaza command
        [CommandMethod("CHAPOOPROJECT")]
        public static void garsazaProject()
        {
            // Opens the server address kept in the settings, or the default address when that
            // setting is empty.
            if (GarsazaModel.Instance.getServer() == "")
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://my.cloudshare.example"));
                return;
            }
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(GarsazaModel.Instance.getServer()));
        }
    }
    //makes it very easy to execute Autocad commands with a button
    public class AutoCADCommandHandler : ICommand
    {
        /// <summary>
        /// Action run by Execute; the command parameter is ignored.
        /// </summary>
        private Action command;
        /// <summary>
        /// Optional predicate; null means the command can always run.
        /// </summary>
        private Func<bool> executable;

        public AutoCADCommandHandler(Action command, Func<bool> executable=null)
        {
            this.command = command;
            this.executable = executable;
        }
        #region ICommand Members

        /// <summary>
        /// Raised whenever WPF suggests its commands be asked again, so executable is read anew.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// The predicate is called on every query, so its answer can change between queries without
        /// the handler being rebuilt.
        /// </summary>
        public bool CanExecute(object parameter) { return executable == null || executable(); }

        public void Execute(object parameter) { command(); }
        #endregion
    }
}
