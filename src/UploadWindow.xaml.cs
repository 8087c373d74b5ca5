/*
 * Lets the user pick a project folder and a file name to save a .dwg into. When the tree loads,
 * one node per project is fetched from Network.Instance. Selecting a node sets the buttons from
 * that node's flags and lists its .dwg documents into fileTable. New Folder adds an editable
 * placeholder, which is committed through addFolder or addFolderRoot on Return or lost focus, and
 * removed on Escape. Save fills newFileName, parentID and projectID and closes with exit left
 * false, while Cancel or any other close sets exit to true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Plugin.JSONobjects;

namespace Plugin {
    /// <summary>
    /// Interaction logic for UploadWindow.xaml
    /// </summary>
    public partial class UploadWindow : Window {
        /// <summary>
        /// parent, child, tb and addingFolder together describe the folder being added.
        /// NewFolder_Click, keyDown and commitFolder all share them.
        /// </summary>
        private DirectoryNode parent;
        private TreeViewItem child;
        private TextBox tb;
        private bool addingFolder;

        /// <summary>
        /// Maps a document name to a string array holding its ID, FolderID and DocumentID in that
        /// order. It is rebuilt on every selection.
        /// </summary>
        public Hashtable fileTable = new Hashtable();

        private string tempFolder;

        /// <summary>
        /// These three fields are set only by Save_Click, just before the window closes.
        /// </summary>
        public string newFileName;
        public int parentID;
        public int projectID;

        /// <summary>
        /// Stays false only when Save closes the window.
        /// </summary>
        public bool exit;
        public UploadWindow(string tempFolder, string mainFileName) {
            InitializeComponent();
            this.tempFolder = tempFolder;
            // Prefills the name box without path or extension; for example "C:\x\plan.dwg" becomes
            // "plan".
            this.FileName.Text = Path.GetFileNameWithoutExtension(mainFileName);
        }

        #region UploadWindow events

        private void TreeView1_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            // The new-folder placeholder is a plain TreeViewItem, and once it is removed no item
            // may be selected: neither is a folder to save into or add to.
            DirectoryNode selected = TreeView1.SelectedItem as DirectoryNode;
            if (selected == null) {
                NewFolder.IsEnabled = false;
                Save.IsEnabled = false;
                return;
            }
            // The wait cursor is reset in the finally block, even when the network call throws.
            Mouse.OverrideCursor = Cursors.Wait;

            NewFolder.IsEnabled = selected.addSubFolder;
            // Saving needs both the add and the edit_own flag.
            Save.IsEnabled = (selected.add && selected.edit_own);
            ListView1.IsEnabled = (selected.add && selected.edit_own);

            try {
                if (selected.view || selected.view_own) {
                    // The fetch happens before the clear, so if it throws, the previous folder's
                    // list and table stay on screen.
                    List<Document> filesList = Network.Instance.getFolderFiles(selected.ID);

                    ListView1.Items.Clear();
                    fileTable.Clear();

                    foreach (Document document in filesList) {
                        // Only .dwg documents are shown, ".DWG" names too.
                        if (document.Name.EndsWith(".dwg", StringComparison.OrdinalIgnoreCase)) {
                            ListView1.Items.Add(new IconLabel(document.Name, ".dwg"));
                            // Two documents with the same name are both listed; the table keeps
                            // the last.
                            fileTable[document.Name] = new string[] { document.ID.ToString(), document.FolderID.ToString(), document.DocumentID.ToString() };
                        }
                    }

                } else {
                    // A folder the user cannot view shows an empty list.
                    ListView1.Items.Clear();
                    fileTable.Clear();
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
            } finally {
                Mouse.OverrideCursor = null;
            }
        }

        #region NewFolder click

        /// <summary>
        /// Adds a TreeViewItem whose header is a TextBox. That placeholder is not a DirectoryNode,
        /// so selecting it disables New Folder and Save.
        /// </summary>
        private void NewFolder_Click(object sender, RoutedEventArgs e) {
            // get selected folder
            parent = (DirectoryNode)TreeView1.SelectedItem;

            if (parent != null) {
                addingFolder = true;
                // create new folder
                child = new TreeViewItem();

                // set folder textbox
                tb = new TextBox();
                tb.Text = "New Folder";

                // Make textbox the child header
                child.Header = tb;
                child.Uid = "New Folder";

                // Show folder
                parent.IsExpanded = true;

                // Add folder to parent
                parent.Items.Add(child);

                // Set events
                // Unfocus event
                tb.LostFocus += commitFolder;
                // Focus
                tb.IsVisibleChanged += (textBox, visibility) => { tb.Focus(); tb.SelectAll(); };
            }
        }

        private void keyDown(object sender, KeyEventArgs e) {
            if (addingFolder && e.Key == Key.Return) {  // Return
                commitFolder(null, null);
            } else if (addingFolder && e.Key == Key.Escape) {   // Escape
                // Escape drops the placeholder and reselects the parent, which runs the selection
                // handler again and reloads the file list.
                parent.Items.Remove(child);
                parent.IsSelected = true;
                addingFolder = false;
            }
        }

        #endregion

        private void commitFolder(object sender, RoutedEventArgs e) {
            // Once a commit clears addingFolder, a later call, such as a LostFocus after Return,
            // does nothing.
            if (!addingFolder)
                return;

            Mouse.OverrideCursor = Cursors.Wait;

            bool exists = false;
            // Items also hold the placeholder and, under a folder whose children could not be
            // listed, the "dummy" string; only folders are compared.
            foreach (object subFolder in parent.Items) {
                // Check for existing folders with the same name
                if (subFolder is DirectoryNode) {
                    // The comparison ignores case, so "Plans" blocks "plans".
                    if (String.Equals(((DirectoryNode)subFolder).label.getText(), tb.Text, StringComparison.OrdinalIgnoreCase)) {
                        exists = true;
                    }
                }
            }

            if (!exists) {
                try {
                    Folder added;
                    // Root nodes are projects, so the new folder is created under the project ID
                    // instead of a folder ID.
                    if (parent.isRoot) {
                        added = Network.Instance.addFolderRoot(parent.projectID, tb.Text);
                    } else {
                        added = Network.Instance.addFolder(parent.ID, tb.Text);
                    }

                    if (added != null) {
                        parent.Items.Remove(child);

                        // The server's returned Folder becomes a real node in place of the
                        // placeholder.
                        DirectoryNode childNode = new DirectoryNode(added);

                        parent.Items.Add(childNode);

                        addingFolder = false;
                    } else {
                        MessageBox.Show("An error occured trying to add the folder", "Error", MessageBoxButton.OK);
                        // Remove folder

                        parent.Items.Remove(child);

                        addingFolder = false;
                    }
                } catch (Exception ex) {
                    // After an exception the placeholder stays and addingFolder stays true, so the
                    // user can retry with Return or cancel with Escape.
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
                }
            } else {
                // Folder with same name exists inform user
                MessageBox.Show("Can not create new folder, name already exists.", "Folder Already exists", MessageBoxButton.OK);
                // The focus goes back to the box with addingFolder still true, so the user can
                // retype the name.
                tb.Focus();
                tb.SelectAll();
            }
            Mouse.OverrideCursor = null;
        }

        #region fileSelector events

        public void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (ListView1.SelectedItem != null) {
                // Picking a listed file copies its name without extension; for example "A-101.dwg"
                // gives "A-101".
                this.FileName.Text = Path.GetFileNameWithoutExtension(((IconLabel)ListView1.SelectedItem).getText());
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e) {
            Keyboard.ClearFocus();
        }

        #endregion

        private void Cancel_Click(object sender, RoutedEventArgs e) {
            this.exit = true;
            this.Close();
        }


        #endregion

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            this.exit = true;
        }

        private void Save_Click(object sender, RoutedEventArgs e) {
            // Only the empty string is rejected. A name made of spaces gets through.
            if (FileName.Text == "") {
                MessageBox.Show("Invalid filename.", "Invalid filename", MessageBoxButton.OK);
            } else {
                // The cast holds because Save is enabled only while a DirectoryNode is selected.
                DirectoryNode selected = (DirectoryNode)TreeView1.SelectedItem;
                // ".dwg" is always appended; for example "plan" becomes "plan.dwg".
                newFileName = FileName.Text + ".dwg";
                parentID = selected.ID;
                projectID = selected.projectID;

                // Unhooking Window_Closing keeps exit false, which marks this close as a save and
                // not a cancel.
                this.Closing -= Window_Closing;
                this.Close();
            }
        }

        #region fileSelector_load

        private void TreeView1_Loaded(object sender, RoutedEventArgs e) {
            try {
                // Each project becomes a top-level node. If the fetch fails, a message box shows
                // and the tree stays empty.
                List<Project> projectList = Network.Instance.getProjects();

                foreach (Project project in projectList) {
                    DirectoryNode node = new DirectoryNode(project.Name, project.ID, project.AdminFieldsPresent);
                    TreeView1.Items.Add(node);
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
            }
        }

        #endregion
    }
}
