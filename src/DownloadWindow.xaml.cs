using System;
using System.Windows;
using System.Windows.Input;
using RestSharp;
using System.Windows.Controls;
using System.Diagnostics;
using System.ComponentModel;

namespace Plugin
{
	/// <summary>
	/// Window for downloading a file from server to acad.
	/// </summary>
	public partial class DownloadWindow : Window
    {
		// Information parameters for the file
		public string FileName;
		public int DocumentID;
		public int FolderID;
		// Used to determine if window was closed
		public bool exit = false;
        public DownloadWindow()
        {
            InitializeComponent();
			// Any close, including the title-bar button, counts as a cancel unless Open_Click
			// unhooks this handler first.
			Closing += Window_Closing;
			this.FileTreeView.initFileTreeView(this.Open, this.Garsaza);
			TreeView1.Loaded += TreeView1_Loaded;
			TreeView1.SelectedItemChanged += TreeView1_SelectedItemChanged;
        }

		// Initializes left frame in tree view with all active projects
		private void TreeView1_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				foreach (JSONobjects.Project project in Network.Instance.getProjects())
				{
					DirectoryNode projectContainer = new DirectoryNode(project.Name, project.ID, project.AdminFieldsPresent);
					TreeView1.Items.Add(projectContainer);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
			}
		}

		// Event changing the middle frame, so its contents changes to be folders or files inside the selected folder/project
		private void TreeView1_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// The "dummy" item of a node whose folders could not be listed, or no selection, is no
			// folder to list.
			DirectoryNode selected = TreeView1.SelectedItem as DirectoryNode;
			if (selected == null)
				return;
			Mouse.OverrideCursor = Cursors.Wait;
			// Project nodes sit directly under the TreeView. Selecting one clears the file list
			// instead of fetching files.
			if (selected.Parent is TreeView)
			{
				this.FileTreeView.Items.Clear();
			} 
			else
			{
				this.FileTreeView.getFiles(selected.ID);
				e.Handled = true;
			}
			Mouse.OverrideCursor = null;
		}

		private void Open_Click(object sender, RoutedEventArgs e)
		{
			string[] values = this.FileTreeView.getSelectedItem();
			// Positions 1 to 3 of the selection hold folder ID, document ID and file name.
			// int.Parse throws if an ID is not numeric.
			this.FileName = values[3];
			this.DocumentID = int.Parse(values[2]);
			this.FolderID = int.Parse(values[1]);
			// Unhooked before Close so that exit stays false and the caller treats the window as a
			// completed selection.
			Closing -= Window_Closing;
			this.Close();
		}

		// Exits window if cancel is pressed
		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Closing -= Window_Closing;
			exit = true;
			this.Close();
		}

		// Set value for exit to true when window is closed
		void Window_Closing(object sender, CancelEventArgs e)
		{
			exit = true;
		}

		// Opens the file in garsaza for viewing
		private void Garsaza_Click(object sender, RoutedEventArgs e)
		{
			string[] values = this.FileTreeView.getSelectedItem();
			// The saved server address already carries its scheme, so it is used as the start of
			// the viewer address as it is.
			Process.Start(new ProcessStartInfo(GarsazaModel.Instance.getServer() + "/protected/DocumentViewer.xhtml?f=" + values[1] + "&r=" + values[0] + "&name="));
		}
	}
}
