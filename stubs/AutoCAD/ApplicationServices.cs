// Stand-in for AutoCAD's Autodesk.AutoCAD.ApplicationServices API (the host program can't be had
// here): documents, system variables, modal windows and the user profile, with only the members
// that the plug-in uses. A drawing is held as the bytes of its file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static UserConfigurationManager UserConfigurationManager { get; } = new UserConfigurationManager();

        /// <summary>
        /// Raised by the host whenever it has nothing left to do.
        /// </summary>
        public static event EventHandler Idle;

        /// <summary>
        /// The host's part: tells the plug-ins that the host is idle.
        /// </summary>
        public static void RaiseIdle()
        {
            Idle?.Invoke(null, EventArgs.Empty);
        }

        public static bool? ShowModalWindow(Window window)
        {
            return window.ShowDialog();
        }

        /// <summary>
        /// DWGTITLED is 1 when the active drawing has its own file on disk, else 0.
        /// </summary>
        public static object GetSystemVariable(string name)
        {
            if (name != "DWGTITLED")
                throw new ArgumentException("Unknown system variable: " + name);
            Document active = DocumentManager.MdiActiveDocument;
            return (short)(active != null && File.Exists(active.Name) ? 1 : 0);
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class DocumentCollectionEventArgs : EventArgs
    {
    }

    public class DocumentDestroyedEventArgs : EventArgs
    {
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public delegate void DocumentDestroyedEventHandler(object sender, DocumentDestroyedEventArgs e);

    public class DocumentCollection
    {
        public event DocumentCollectionEventHandler DocumentCreated;

        public event DocumentDestroyedEventHandler DocumentDestroyed;

        public Document MdiActiveDocument { get; set; }

        public bool DocumentActivationEnabled { get; set; } = true;

        /// <summary>
        /// Reads the drawing file into a new document.
        /// </summary>
        public Document Open(string fileName, bool forReadOnly)
        {
            Document document = new Document(Path.GetFullPath(fileName), File.ReadAllBytes(fileName));
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs());
            return document;
        }
    }

    public class Document
    {
        internal Document(string name, byte[] drawing)
        {
            Name = name;
            Database = new Database(drawing);
        }

        /// <summary>
        /// The full path of the drawing's file.
        /// </summary>
        public string Name { get; }

        public Database Database { get; }

        /// <summary>
        /// Runs a command line; the stand-in knows "_QSAVE", which saves the drawing to its own
        /// file.
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            if (command.Trim().ToUpperInvariant() != "_QSAVE")
                throw new NotSupportedException("Unknown command: " + command);
            Database.SaveAs(Name, false, DwgVersion.AC1032, Database.SecurityParameters);
        }
    }

    public class UserConfigurationManager
    {
        public IConfigurationSection OpenCurrentProfile()
        {
            return new ProfileSection("");
        }
    }

    public interface IConfigurationSection : IDisposable
    {
        IConfigurationSection CreateSubsection(string name);
        bool ContainsSubsection(string name);
        IConfigurationSection OpenSubsection(string name);
        void WriteProperty(string name, object value);
        object ReadProperty(string name, object defaultValue);
    }

    /// <summary>
    /// One section of the profile, which persists as "section/property", a tab and the value, a
    /// line each, in a plain file under the user's application-data folder.
    /// </summary>
    class ProfileSection : IConfigurationSection
    {
        static readonly string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AutoCAD stand-in", "profile.txt");
        readonly string path;

        public ProfileSection(string path)
        {
            this.path = path;
        }

        static Dictionary<string, string> load()
        {
            if (!File.Exists(file))
                return new Dictionary<string, string>();
            return File.ReadAllLines(file).Select(line => line.Split(new[] { '\t' }, 2)).ToDictionary(pair => pair[0], pair => pair[1]);
        }

        public IConfigurationSection CreateSubsection(string name)
        {
            return new ProfileSection(path + name + "/");
        }

        public bool ContainsSubsection(string name)
        {
            return load().Keys.Any(key => key.StartsWith(path + name + "/"));
        }

        public IConfigurationSection OpenSubsection(string name)
        {
            if (!ContainsSubsection(name))
                throw new KeyNotFoundException("No subsection " + path + name);
            return new ProfileSection(path + name + "/");
        }

        public void WriteProperty(string name, object value)
        {
            Dictionary<string, string> properties = load();
            properties[path + name] = Convert.ToString(value);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, properties.Select(pair => pair.Key + "\t" + pair.Value));
        }

        public object ReadProperty(string name, object defaultValue)
        {
            string value;
            return load().TryGetValue(path + name, out value) ? value : defaultValue;
        }

        public void Dispose()
        {
        }
    }
}
