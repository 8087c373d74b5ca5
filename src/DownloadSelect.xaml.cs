/*
 * Lets the user pick which of the offered files to download, with one checkbox per dictionary key
 * and a select-all box. OK removes every unchecked name from the dictionary that was passed in, so
 * afterwards the caller's own dictionary holds only the chosen files. Cancel or a title-bar close
 * sets exit instead. countCheckBoxes keeps the select-all box and the item boxes in step.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace Plugin
{
    /// <summary>
    /// Interaction logic for DownloadSelect.xaml
    /// </summary>
    public partial class DownloadSelect : Window
    {
        public Dictionary<string, int> fileDictionary;
        public bool exit;

        public DownloadSelect(Dictionary<string, int> fileDictionary)
        {
            InitializeComponent();
            this.fileDictionary = fileDictionary;
            foreach (string name in fileDictionary.Keys)
            {
                
                ListViewItem item = new ListViewItem();
                CheckBox cb = new CheckBox();
                // Each item box recounts on change, which keeps the label and the select-all box
                // current.
                cb.Checked += new RoutedEventHandler(countCheckBoxes);
                cb.Unchecked += new RoutedEventHandler(countCheckBoxes);
                cb.Content = name;
                item.Content = cb;
                ListView.Items.Add(item);
            }
            this.ListView.SelectionMode = SelectionMode.Single;
            // Every box starts checked; each check raises countCheckBoxes, which also ticks the
            // select-all box once all are checked.
            CheckBox_Checked(null, null);
            this.Closing += Window_Closing;
        }

        private void Ok(object sender, RoutedEventArgs e)
        {
            foreach (ListViewItem lvi in ListView.Items)
            {
                CheckBox cb = (CheckBox)lvi.Content;
                // IsChecked is nullable here: a false box is removed, while a box left in the null
                // state stays in the dictionary.
                if (!cb.IsChecked == true)
                {
                    fileDictionary.Remove((string)cb.Content);
                }
            }
            this.Closing -= Window_Closing;
            this.Close();
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            this.Closing -= Window_Closing;
            this.exit = true;
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.exit = true;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            foreach (ListViewItem i in ListView.Items)
            {
                ((CheckBox)i.Content).IsChecked = true;
            }
            this.Label.Content = ListView.Items.Count + " files will be downloaded.";
        }

        private void CheckBox_UnChecked(object sender, RoutedEventArgs e)
        {
            foreach (ListViewItem i in ListView.Items)
            {
                ((CheckBox)i.Content).IsChecked = false;
            }
            this.Label.Content = "0 files will be downloaded.";
        }

        private void countCheckBoxes(object sender = null, RoutedEventArgs e = null)
        {
            int count = 0;
            foreach(ListViewItem lvi in ListView.Items)
            {
                if (((CheckBox)lvi.Content).IsChecked == true)
                    count++;
            }

            this.Label.Content = count + " files will be downloaded.";
            // The select-all box is synced with whether all items are checked. Its handlers are
            // detached first so that setting it doesn't check or clear every item. For example,
            // unchecking one of three files gives count 2 and clears the select-all box while the
            // other two stay checked.
            if(CheckBox.IsChecked != (ListView.Items.Count == count))
            {
                CheckBox.Checked -= CheckBox_Checked;
                CheckBox.Unchecked -= CheckBox_UnChecked;
                CheckBox.IsChecked = ListView.Items.Count == count;
                CheckBox.Checked += CheckBox_Checked;
                CheckBox.Unchecked += CheckBox_UnChecked;
            }
        }
    }
}
