using System;
using System.IO;
using System.Windows.Controls;
using AceTransmit;

namespace Plugin {
    /// <summary>
    /// Tree item for one file of a transmittal set; its check box state is mirrored into
    /// tf.includeInTransmittal.
    /// </summary>
    class XREFNode : TreeViewItem {
        private CheckBox cb;

        public XREFNode parentNode;

        public TransmittalFile tf;

        private bool isRoot;

        /// <summary>
        /// Construct a new tree node with the specified label text.
        /// </summary>
        /// <param name = "tag"></param>
        /// <param name = "isRoot"></param>
        public XREFNode(string tag, bool isRoot = false) {
            this.isRoot = isRoot;

            // The root shows plain text, not a check box, so it cannot be unchecked; its check box
            // is still created so propagation calls on it have something to set.
            if (isRoot) {
                cb = new CheckBox();
                Header = tag;
            } else {
                cb = new CheckBox();
                cb.Content = tag;
                Header = cb;
                cb.Click += clickedEventListener;
            }
        }

        private void setLabel(String text, String path) {
            IconLabel label = new IconLabel(text, System.IO.Path.GetExtension(path));
            cb.Content = label;
        }

        private void clickedEventListener(object sender, System.Windows.RoutedEventArgs e) {
            if (cb.IsChecked == true) {
                checkedEventListener(sender, e);
            } else {
                unCheckedEventListener(sender, e);
            }
        }

        /// <summary>
        /// Checking a file also checks every ancestor, so a dependent is never sent without the
        /// files that reference it, and checks all its descendants.
        /// </summary>
        private void checkedEventListener(object sender, System.Windows.RoutedEventArgs e) {
            setCheckedPropagateUp();
            setCheckedPropagateDown(true);
        }

        /// <summary>
        /// Unchecking clears this node and all descendants but leaves ancestors checked.
        /// </summary>
        private void unCheckedEventListener(object sender, System.Windows.RoutedEventArgs e) {
            this.cb.IsChecked = false;
            this.tf.includeInTransmittal = 0;

            foreach (XREFNode node in Items) {
                node.setCheckedPropagateDown(false);
            }
        }

        public void setCheckedPropagateDown(bool value) {
            this.cb.IsChecked = value;
            // tf must be set by addTransmittalFile before any propagation, or this line throws.
            this.tf.includeInTransmittal = (value) ? 1 : 0;

            foreach (XREFNode node in Items) {
                node.setCheckedPropagateDown(value);
            }
        }

        private void setCheckedPropagateUp() {
            this.cb.IsChecked = true;
            this.tf.includeInTransmittal = 1;

            if (parentNode != null) {
                parentNode.setCheckedPropagateUp();
            }
        }

        public void addXREFNode(XREFNode node) {
            node.parentNode = this;
            this.Items.Add(node);
        }

        /// <summary>
        /// Formats a size in base 1024 to one decimal, e.g. 1536 gives "1.5KB". Sizes of 1024 GB or
        /// more would index past the suffix array.
        /// </summary>
        private static String getFileSize(TransmittalFile file) {
            int bytes = file.fileSize;
            String[] suffixes = { "B", "KB", "MB", "GB" };
            if (bytes == 0)
                return "0" + suffixes[0];
            long absoluteBytes = Math.Abs((long)bytes);
            int place = Convert.ToInt32(Math.Floor(Math.Log(absoluteBytes, 1024)));
            double num = Math.Round(absoluteBytes / Math.Pow(1024, place), 1);
            return (Math.Sign(bytes) * num).ToString() + suffixes[place];
        }

        public void addTransmittalFile(TransmittalFile tf) {
            this.tf = tf;

            // Non-root dependents start checked only if they are .dwg files, in any case; other
            // references such as images start unchecked.
            if (!isRoot) {
                if (!tf.sourcePath.EndsWith(".dwg", StringComparison.OrdinalIgnoreCase)) {
                    cb.IsChecked = false;
                    this.tf.includeInTransmittal = 0;
                } else {
                    cb.IsChecked = true;
                    this.tf.includeInTransmittal = 1;
                }
            } else {
                // The root drawing is always included.
                this.tf.includeInTransmittal = 1;
            }

            // Build child nodes for the dependents of "this" and add them to the tree
            int count = tf.numberOfDependents;
            for (int j = 0; j < count; j++) {
                XREFNode tempNode = new XREFNode(System.IO.Path.GetFileName(tf.getDependent(j).sourcePath) + " (" + getFileSize(tf.getDependent(j)) + ")");
                // The child is filled in recursively before deciding whether to attach it.
                tempNode.addTransmittalFile(tf.getDependent(j));
                // Dependents with size 0 are not added to the tree, and keep the include flag set
                // by the recursive call above.
                if (tf.getDependent(j).fileSize != 0) { // The connect server will set the size of the file to 0 if the file is missing.
                    if (tf.getDependent(j).sourcePath != "") //We check this because Acetransmit returns "" when the path is something like '##AttachedFile##Sheets Set View Plot Styles(12921C)##0##'
                    {
                        try {
                            tempNode.setLabel(System.IO.Path.GetFileName(tf.getDependent(j).sourcePath) + " (" + getFileSize(tf.getDependent(j)) + ")", tf.getDependent(j).sourcePath);
                        }
                        catch {
                            // Without an icon the name is shown as plain text, as for an empty path.
                            tempNode.cb.Content = System.IO.Path.GetFileName(tf.getDependent(j).sourcePath) + " (" + getFileSize(tf.getDependent(j)) + ")";
                        }
                    } else {
                        // With an empty path there is no extension for an icon, so plain text is
                        // used.
                        tempNode.cb.Content = System.IO.Path.GetFileName(tf.getDependent(j).sourcePath) + " (" + getFileSize(tf.getDependent(j)) + ")";
                    }
                    this.addXREFNode(tempNode);
                }
            }
        }
    }
}
