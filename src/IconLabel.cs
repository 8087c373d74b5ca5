/*
 * Header control that pairs a 16-pixel icon with a text label. setIcon maps four keywords to icons
 * from ExtApp.GetIcon. For any value starting with a dot, it asks Windows for the icon associated
 * with that extension by way of a short-lived temp file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Plugin
{
    class IconLabel : StackPanel
    {
        System.Windows.Controls.Image img;
        Label lbl;

        public IconLabel(string text, string extension)
        {
            lbl = new Label();
            lbl.Content = text;
            img = new System.Windows.Controls.Image();

            this.setIcon(extension);

            this.Orientation = System.Windows.Controls.Orientation.Horizontal;
            this.Children.Add(img);
            this.Children.Add(lbl);
        }

        /*
         *                          GETTERS AND SETTERS
         *************************************************************************
        */

        public string getText()
        {
            // Label content is only ever set from strings here, so the cast holds.
            return (string)lbl.Content;
        }
        public void setText(string text)
        {
            lbl.Content = text;
        }

        public void setIcon(string extension)
        {
            // An empty extension falls back to .tmp, so the system icon for that type is shown.
            if (extension == "")
                extension = ".tmp";
            if (!extension.StartsWith("."))
            {
                if (extension == "folder")
                {
                    img.Source = ExtApp.GetIcon(ExtApp.smallFolder);
                    return;
                }
                if (extension == "openFolder")
                {
                    img.Source = ExtApp.GetIcon(ExtApp.smallOpenFolder);
                    return;
                }
                if (extension == "link")
                {
                    img.Source = ExtApp.GetIcon(ExtApp.smallLink);
                    return;
                }
                if(extension == "root")
                {
                    img.Source = ExtApp.GetIcon(ExtApp.smallGarsaza);
                    return;
                }
                // Any other keyword leaves the current image unchanged.
                return;
            }
            // An empty file with the extension is created so Windows returns the icon associated
            // with that type. A random name creates no file of its own, so none is left behind.
            string path = Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName()) + extension;

            FileStream fs = File.Create(path);

            // The associated icon is scaled to 16 by 16 and passed through a PNG in memory,
            // because WPF can't show a System.Drawing bitmap directly; the memory stream becomes
            // the image's source.
            Bitmap bitmap = new System.Drawing.Bitmap(Icon.ExtractAssociatedIcon(path).ToBitmap(), new System.Drawing.Size(16, 16));
            MemoryStream memory = new MemoryStream();
            bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
            memory.Position = 0;
            BitmapImage bitmapimage = new BitmapImage();
            bitmapimage.BeginInit();
            bitmapimage.StreamSource = memory;
            bitmapimage.EndInit();
            img.Source = bitmapimage;

            // The file stays open until the icon has been read and is removed right after.
            fs.Close();
            File.Delete(path);
        }
    }
}
