// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices API (the host program can't be had
// here): a drawing's database is the bytes of its file, with only the members that the plug-in
// uses.
using System;
using System.IO;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum DwgVersion
    {
        AC1032
    }

    public enum FindFileHint
    {
        Default
    }

    public struct SecurityParameters
    {
    }

    public class Database
    {
        readonly byte[] drawing;

        internal Database(byte[] drawing)
        {
            this.drawing = drawing;
        }

        public SecurityParameters SecurityParameters { get; }

        /// <summary>
        /// Writes the drawing to fileName.
        /// </summary>
        public void SaveAs(string fileName, bool bBakAndRename, DwgVersion version, SecurityParameters security)
        {
            File.WriteAllBytes(fileName, drawing);
        }
    }

    public class HostApplicationServices
    {
        public static HostApplicationServices Current { get; } = new HostApplicationServices();

        /// <summary>
        /// The full path of an existing file; throws when there is none.
        /// </summary>
        public string FindFile(string fileName, Database database, FindFileHint hint)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("File not found", fileName);
            return Path.GetFullPath(fileName);
        }
    }
}
