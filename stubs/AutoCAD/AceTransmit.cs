// Stand-in for AutoCAD's eTransmit COM library, AceTransmit (part of the host program, which
// can't be had here), with only the members that the plug-in uses. Reading a drawing's references
// is AutoCAD's own work: the stand-in's graph is the drawing alone, with no dependents.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace AceTransmit
{
    /// <summary>
    /// Carries the CLSID that the plug-in creates it from; the README's Example section registers
    /// it on Windows.
    /// </summary>
    [ComVisible(true)]
    [Guid("4687F338-59AB-48AA-9167-4B4972BFBBF3")]
    public class TransmittalOperation
    {
        readonly TransmittalInfo info = new TransmittalInfo();
        readonly TransmittalFilesGraph graph = new TransmittalFilesGraph();
        readonly List<string> packed = new List<string>();

        public TransmittalInfo getTransmittalInfoInterface()
        {
            return info;
        }

        /// <summary>
        /// Returns 0 when the drawing was added; it becomes the graph's root.
        /// </summary>
        public int addDrawingFile(string fileName, out TransmittalFile file)
        {
            file = null;
            if (!File.Exists(fileName))
                return 1;
            file = new TransmittalFile(Path.GetFullPath(fileName));
            graph.root = file;
            return 0;
        }

        public TransmittalFilesGraph graphInterfacePtr()
        {
            return graph;
        }

        /// <summary>
        /// Copies each file of the graph whose includeInTransmittal is 1 into destinationRoot.
        /// </summary>
        public void createTransmittalPackage()
        {
            packed.Clear();
            pack(graph.root);
        }

        void pack(TransmittalFile file)
        {
            if (file == null)
                return;
            if (file.includeInTransmittal == 1)
            {
                File.Copy(file.sourcePath, Path.Combine(info.destinationRoot, Path.GetFileName(file.sourcePath)), true);
                packed.Add(file.sourcePath);
            }
            for (int i = 0; i < file.numberOfDependents; i++)
                pack(file.getDependent(i));
        }

        /// <summary>
        /// Lists the files that the last package holds.
        /// </summary>
        public string getTransmittalReport()
        {
            return "Transmittal report" + Environment.NewLine + string.Join(Environment.NewLine, packed);
        }
    }

    public class TransmittalInfo
    {
        public int includeXrefDwg { get; set; }
        public int includeImageFile { get; set; }
        public int includePDFUnderlay { get; set; }
        public int includePlotFile { get; set; }
        public int includeFontFile { get; set; }
        public int includeDataLinkFile { get; set; }
        public int includeDGNUnderlay { get; set; }
        public int includeDWFUnderlay { get; set; }
        public int includeMaterialTextureFile { get; set; }
        public int includeNestedOverlayXrefDwg { get; set; }
        public int includePhotometricWebFile { get; set; }
        public int includeUnloadedReferences { get; set; }
        public int includeUnloadedXrefDwg { get; set; }

        /// <summary>
        /// The plug-in's own SaveDwgFormat value.
        /// </summary>
        public Enum saveVersion { get; set; }

        public string destinationRoot { get; set; }
    }

    public class TransmittalFilesGraph
    {
        internal TransmittalFile root;

        public TransmittalFile getRoot()
        {
            return root;
        }
    }

    public class TransmittalFile
    {
        readonly List<TransmittalFile> dependents = new List<TransmittalFile>();

        internal TransmittalFile(string sourcePath)
        {
            this.sourcePath = sourcePath;
            fileSize = (int)new FileInfo(sourcePath).Length;
        }

        public string sourcePath { get; }
        public int fileSize { get; }
        public int includeInTransmittal { get; set; }
        public int numberOfDependents => dependents.Count;

        public TransmittalFile getDependent(int index)
        {
            return dependents[index];
        }
    }
}
