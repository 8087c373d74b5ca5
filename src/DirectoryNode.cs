/*
 * Tree node for a project root or a server folder whose subfolders load lazily. A node that may
 * have children gets a placeholder item so the expand arrow shows. The first expansion fetches the
 * children through Network and replaces the placeholder, and later expansions reuse them. Access
 * flags come from the folder's Access data, while the root grants view to everyone and adding
 * subfolders only to admins.
 */
using Plugin.JSONobjects;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Plugin
{
    class DirectoryNode : TreeViewItem
    {
        public int projectID;
        public int ID;
        private bool hasChildren;

        //For Access Check
        public bool isRoot;
        public IconLabel label;
        public bool view, view_own, add, addSubFolder, edit, edit_own;
        private bool addRevision, addRevisionOwn;

        private bool addedChildren;

        /// <summary>
        /// The root keeps ID 0; its children are fetched by project ID instead.
        /// </summary>
        public DirectoryNode(string name, int projectID, bool isAdmin)
        {
            isRoot = true;
            this.projectID = projectID;
            hasChildren = true;
            this.view = true;
            this.add = false;
            this.addSubFolder = isAdmin;
            this.edit = false;
            this.edit_own = false;

            label = new IconLabel(name, "root");
            this.Header = label;
           
            if (this.hasChildren)
            {
                // Add a node in order to display the triangle
                this.Items.Add("dummy");
            }
            this.Expanded += this.expandNode;
            this.Collapsed += this.collapseNode;
        }

        public DirectoryNode(Folder fldr)
        {
            this.isRoot = false;
            this.projectID = fldr.ProjectID;
            this.ID = fldr.ID;
            // With NrChildren 0 no placeholder is added, so the node shows no arrow and never
            // loads.
            this.hasChildren = 0 < fldr.NrChildren;

            this.view = fldr.Access.VIEW;
            this.view_own = fldr.Access.VIEW_OWN;
            this.add = fldr.Access.ADD;
            this.addSubFolder = fldr.Access.ADD_SUBFOLDER;
            this.edit = fldr.Access.EDIT;
            this.edit_own = fldr.Access.EDIT_OWN;

            this.label = new IconLabel(fldr.Name, "folder");
            this.Header = label;

            if (this.hasChildren)
            {
                // Add a node in order to display the triangle
                this.Items.Add("dummy");
            }
            this.Expanded += this.expandNode;
            this.Collapsed += this.collapseNode;
        }

        public int getDirectoryID()
        {
            return this.ID;
        }

        public void expandNode(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Expanding a node also selects it.
                this.IsSelected = true;
                if (this.hasChildren)
                {
                    if(!this.isRoot)
                        label.setIcon("openFolder");
                    if (!this.addedChildren)
                    {
                        List<Folder> folders;
                        if (this.isRoot)
                        {
                            folders = Network.Instance.getProjectChildren(this.projectID);
                        }
                        else
                        {
                            folders = Network.Instance.getFolderChildren(this.ID);
                        }

                        // An empty reply is taken as missing permission; returning here keeps the
                        // placeholder and leaves addedChildren false, so the next expansion asks
                        // again.
                        if (folders.Count == 0)
                        {
                            Mouse.OverrideCursor = null;
                            MessageBox.Show("You do not have permissions to view children folders", "Error", MessageBoxButton.OK);
                            return;
                        }
                        // The placeholder is the only item before the first load, so index 0
                        // removes it.
                        this.Items.RemoveAt(0);
                        foreach (Folder fldr in folders)
                        {
                            // Only folders of type DOCUMENTS become nodes, so a node can end up
                            // empty even when the server did return folders.
                            if(fldr.Type == "DOCUMENTS")
                                this.Items.Add(new DirectoryNode(fldr));
                        }
                        this.addedChildren = true;
                    }
                }
                // Expanded bubbles up the tree, so marking it handled stops parent nodes from
                // running their own expandNode for this child.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
                e.Handled = true;
            }

            Mouse.OverrideCursor = null;
        }


        public void collapseNode(object sender, RoutedEventArgs e)
        {
            // The root keeps its root icon.
            if (!this.isRoot)
                label.setIcon("folder");
        }
    }
}
