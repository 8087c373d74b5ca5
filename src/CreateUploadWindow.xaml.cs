/*
 * Builds a transmittal package of the active drawing, or of a given saved file, so it can be
 * uploaded. On load it creates the transmittal COM object from its class ID, turns on every
 * include option, adds the drawing and shows its reference graph in the tree. OK then writes the
 * package into a fresh temp folder, adding a text report when more than one file results. The
 * caller reads fileName, tempDirectory and exit; exit is true after Cancel or a title-bar close
 * and stays false after OK.
 */
using AceTransmit;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using System.Runtime.InteropServices;
using System;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Plugin
{
    /// <summary>
    /// Interaction logic for CreateUploadWindow.xaml
    /// </summary>
    public partial class CreateUploadWindow : Window
    {
        private TransmittalOperation transmittalOperation;
        public string fileName;
        public string tempDirectory;
        public bool exit;
        private string savedName;

        public CreateUploadWindow(string savedName)
        {
            InitializeComponent();
            this.savedName = savedName;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Type transmittalOperationType = Type.GetTypeFromCLSID(new Guid("4687F338-59AB-48AA-9167-4B4972BFBBF3"));
            this.transmittalOperation = (TransmittalOperation)Activator.CreateInstance(transmittalOperationType);
            
            TransmittalInfo ti = this.transmittalOperation.getTransmittalInfoInterface();
            // Each include flag set to 1 makes the package carry that kind of dependent file, and
            // eNoConversion keeps the drawings in their own format.
            ti.includeXrefDwg = 1;
            ti.includeImageFile = 1;
            ti.includePDFUnderlay = 1;
            ti.includePlotFile = 1;
            ti.includeFontFile = 1;
            ti.includeDataLinkFile = 1;
            ti.includeDGNUnderlay = 1;
            ti.includeDWFUnderlay = 1;
            ti.includeMaterialTextureFile = 1;
            ti.includeNestedOverlayXrefDwg = 1;
            ti.includePhotometricWebFile = 1;
            ti.includeUnloadedReferences = 1;
            ti.includeUnloadedXrefDwg = 1;
            ti.saveVersion = SaveDwgFormat.eNoConversion;

            TransmittalFile file;
            string currentFile = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Name;
            // A saved name, when given, replaces the active document's name, so the package is
            // built from that path.
            if (this.savedName != null)
                currentFile = this.savedName;
            this.fileName = Path.GetFileName(currentFile);
            // The tree is filled only when addDrawingFile returns 0; for any other result the
            // window opens with an empty tree.
            if (transmittalOperation.addDrawingFile(currentFile, out file) == 0)
            {
                TransmittalFile root = transmittalOperation.graphInterfacePtr().getRoot();

                XREFNode current = new XREFNode("Current Drawing", true);
                current.addTransmittalFile(root);
                TreeView1.Items.Add(current);
                current.ExpandSubtree();
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            this.tempDirectory = Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
            DirectoryInfo tempDirectoryInfo = Directory.CreateDirectory(this.tempDirectory);
            // The destination must be set before createTransmittalPackage, which writes into it;
            // the random folder name keeps separate runs apart.
            transmittalOperation.getTransmittalInfoInterface().destinationRoot = this.tempDirectory;
            transmittalOperation.createTransmittalPackage();

            // The report is written only when the package holds more than one file; for fileName
            // Plan.dwg it is saved as Plan.txt beside the files.
            if (tempDirectoryInfo.GetFiles().Count<FileInfo>() > 1)
            {
                string transmittal = transmittalOperation.getTransmittalReport();
                System.IO.File.WriteAllText(this.tempDirectory + "\\" + System.IO.Path.GetFileNameWithoutExtension(this.fileName) + ".txt", transmittal);
            }

            // Detaching the Closing handler first keeps exit false, which marks a completed OK.
            this.Closing -= Window_Closing;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.exit = true;
            this.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            this.exit = true;
        }
    }

}
