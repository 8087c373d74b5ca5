/*
 * Shows the drawings of one server folder as a tree, each with its linked drawings as children,
 * and enables two buttons from the selection. getFiles fetches the folder's documents, keeps the
 * .dwg ones and records each one's IDs in fileTable under its name; getSelectedItem later reads
 * that entry back. Hovering a top-level item requests a preview image, and the callback shows it
 * in a tooltip. initFileTreeView has to run first, because the buttons it stores are used by the
 * other steps.
 */
using Plugin.JSONobjects;
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Plugin
{
    class FileTreeView : TreeView
    {
        Button ok;
        Button garsaza;
        /// <summary>
        /// Maps a document name to { ID, FolderID, DocumentID, name } as strings, for top-level
        /// items only.
        /// </summary>
        Dictionary<string, string[]> fileTable = new Dictionary<string, string[]>();
        TreeViewItem hoveredItem;
        ToolTip previewToolTip = new ToolTip();

        public void initFileTreeView(Button ok, Button garsaza)
        {
            this.ok = ok;
            this.garsaza = garsaza;
            garsaza.IsEnabled = false;
            ok.IsEnabled = false;
            this.SelectedItemChanged += FileTreeView_SelectedItemChanged;
        }

        private void tvi_MouseEnter(object sender, MouseEventArgs e)
        {
            // The item is remembered so a late preview reply can check that the mouse is still on
            // it; the DocumentID at index 2 selects the preview.
            hoveredItem = (TreeViewItem)sender;
            if (hoveredItem.IsMouseOver)
            {
                Network.Instance.getDocumentPreview(Int32.Parse(fileTable[((IconLabel)hoveredItem.Header).getText()][2]), imageCallback);
                previewToolTip.IsOpen = false;
            }
        }

        private void imageCallback(RestSharp.IRestResponse response)
        {
            if (response.StatusCode != HttpStatusCode.OK)
                return;

            // The callback may run off the UI thread, so the hovered item is read and the tooltip
            // built through the dispatcher.
            this.Dispatcher.Invoke(() =>
            {
                // A reply for an item the mouse has left is dropped, so a slow preview doesn't pop
                // up over another item.
                if (hoveredItem == null)
                    return;
                if (!hoveredItem.IsMouseOver)
                    return;

                try
                {
                    if (response != null)
                    {
                        Byte[] pngData = response.RawBytes;

                        var image = new BitmapImage();
                        image.BeginInit();
                        image.StreamSource = new System.IO.MemoryStream(pngData);
                        image.CreateOptions = BitmapCreateOptions.None;
                        image.CacheOption = BitmapCacheOption.Default;
                        image.EndInit();

                        Image i = new Image();
                        i.Source = image;
                        previewToolTip.Content = i;
                        previewToolTip.IsOpen = true;
                    }
                }
                catch(Exception)
                {
                    // Bytes that don't decode as an image close the tooltip instead of throwing.
                    previewToolTip.IsOpen = false;
                }
            });
        }

        private void tvi_MouseLeave(object sender, MouseEventArgs e)
        {
            previewToolTip.IsOpen = false;
        }

        private void FileTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Only the folder's own files, the items directly under the tree, have an entry in
            // fileTable; a linked child is listed with its drawing and can't be chosen by itself.
            bool listed = this.SelectedItem != null && ((TreeViewItem)this.SelectedItem).Parent == this;
            garsaza.IsEnabled = listed;
            ok.IsEnabled = listed;
        }

        public void getFiles(int folderId)
        {
            try
            {
                ok.IsEnabled = false;
                garsaza.IsEnabled = false;

                List<Document> files = Network.Instance.getFolderFiles(folderId);

                // The table and items are cleared only after the fetch succeeds, so a failed fetch
                // leaves the previous listing in place.
                fileTable.Clear();
                this.Items.Clear();

                foreach (Document d in files)
                {
                    string documentName = d.Name;
                    if (documentName.EndsWith(".dwg", StringComparison.OrdinalIgnoreCase))
                    {
                        TreeViewItem child = new TreeViewItem();
                        child.Header = new IconLabel(documentName, ".dwg");
                        child.MouseEnter += tvi_MouseEnter;
                        child.MouseLeave += tvi_MouseLeave;
                        this.Items.Add(child);
                        // Two documents with the same name make Add throw; the catch below shows
                        // the error and the remaining documents aren't listed.
                        fileTable.Add(d.Name, new string[] { d.ID.ToString(), d.FolderID.ToString(), d.DocumentID.ToString(), documentName });

                        // This makes one extra request per drawing; a failure there is reported
                        // inside addLinkedFiles and the listing goes on.
                        addLinkedFiles(child, folderId, d.ID);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButton.OK);
            }
        }

        public void addLinkedFiles(TreeViewItem parent, int folderId, int id)
        {
            try
            {
                List<Document> files = Network.Instance.getLinkedFiles(folderId, id);

                foreach (Document d in files)
                {
                    string documentName = d.Name;
                    if (documentName.EndsWith(".dwg", StringComparison.OrdinalIgnoreCase))
                    {
                        TreeViewItem child = new TreeViewItem();
                        // Linked children have no entry in fileTable, so selecting one leaves the
                        // buttons disabled.
                        child.Header = new IconLabel(documentName, "link");
                        parent.Items.Add(child);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButton.OK);
            }
        }

        public string[] getSelectedItem()
        {
            TreeViewItem selected = (TreeViewItem)this.SelectedItem;
            // Reads the entry under the selected item's label text, so a top-level item must be
            // selected; that is the only case in which the buttons are enabled.
            return fileTable[((IconLabel)selected.Header).getText()];
        }
    }
}
