/*
 * Writes a tree of inkObjects to a CSV, JSON or XML file inside the folder given by the Dir input,
 * with the format chosen by the extension of the Filename input. Each solution checks the name and
 * folder and stores them in fields. It writes only when the export toggle is true, handing the
 * tree, full path and separator settings to the matching Export routine. The decimal separator and
 * CSV delimiter come from text boxes in the right-click menu and are saved with the document.
 * BeforeSolveInstance clears the format labels, SolveInstance adds to them, and AfterSolveInstance
 * joins them into the message shown under the component.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using GH_IO;
using GH_IO.Serialization;

using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;

using System.Drawing;
using Welredex.Data.Utilities;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Diagnostics;
using System.IO;

namespace Welredex.Data.Components
{
    public class Component_IO_Export : GH_Component
    {
        public override Guid ComponentGuid => new Guid("27ee5fb1-0822-46d8-935d-3460dd6d829b");
        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        protected override Bitmap Icon => Properties.Resources.data_export;
        /// <summary>
        /// Last filename and folder taken from the inputs; the menu's open-file and open-folder
        /// actions rebuild the full path from these two fields.
        /// </summary>
        private string save_name = "";
        private string save_folder = "";
        private string save_extension = "";
        /// <summary>
        /// Defaults until changed in the menu are a comma as decimal separator and a semicolon as
        /// CSV delimiter; both are passed to the Export routines on every write.
        /// </summary>
        private string export_decimal = ",";
        private string export_delimiter = ";";

        /// <summary>
        /// Format names written during the current solution, without duplicates.
        /// </summary>
        private List<string> labels = new List<string>();

        public Component_IO_Export() : base("\tExport", "Export", "Export a list of inkObjects to a text file (csv, xml, json).", Constants.uiCategory, Constants.uiSubcategory) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Tree access hands the whole inkObject tree to each SolveInstance call, while the
            // three item inputs make the component run once per filename, folder and toggle set
            // when lists are supplied.
            pManager.AddParameter(new Params.Param_InkObject(), Welredex.Data.Params.Constants.InkObject.name, Welredex.Data.Params.Constants.InkObject.nickname, Welredex.Data.Params.Constants.InkObject.description, GH_ParamAccess.tree);
            pManager.AddTextParameter("Filename", "Name", $"Filename of the file to export the inkObjects to. Please include the file extension (csv, xml, json).", GH_ParamAccess.item);
            pManager.AddTextParameter("Directory Path", "Dir", "Folder directory where the file should be saved.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("export", "export", "Toggle to export inkObjects to a text file (csv, xml, json).", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void BeforeSolveInstance()
        {
            Message = "";
            labels = new List<string>();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_InkObject> input_inkobjects = new GH_Structure<GH_InkObject>();
            DA.GetDataTree(0, out input_inkobjects);

            string input_filename = "";
            string input_directory_path = "";
            bool input_export = false;

            DA.GetData(1, ref input_filename);
            DA.GetData(2, ref input_directory_path);
            DA.GetData(3, ref input_export);

            // The invalid filename characters include the path separators, so the name cannot
            // reach into a subfolder; the folder must come through the Dir input.
            if (input_filename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Filename contains invalid characters.");
                return;
            }

            // Stored before the folder checks, so the menu actions use the latest name even when a
            // later check stops this solution.
            save_name = input_filename;

            if (input_directory_path.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Directory path contains invalid characters.");
                return;
            }

            save_folder = input_directory_path;

            string full_path = System.IO.Path.Combine(save_folder, save_name);

            // An empty Dir input also fails here, because Directory.Exists returns false for an
            // empty string, so nothing is written.
            if (!System.IO.Directory.Exists(save_folder))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Destination directory does not exist. Please select a valid destination folder in the right-click menu of this component.");
                return;
            }

            AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Destination directory: \n" + save_folder);

            // Lowercasing lets "Data.CSV" match the ".csv" case; a name without an extension
            // yields an empty string and falls to the default error.
            string ext = Path.GetExtension(input_filename).ToLower();
            save_extension = ext;

            // With the toggle false the component still validates and shows the folder but writes
            // nothing, so the toggle decides when the file is touched.
            if (input_export)
            {
                string label = "";
                switch (ext)
                {
                    case ".csv":
                        label = "CSV";
                        // Labels are deduplicated because SolveInstance can run several times in
                        // one solution; writing a.csv and b.json in one solution gives "CSV" and
                        // "JSON" on separate lines.
                        if (!labels.Contains(label)) labels.Add(label);
                        // The argument order here is delimiter then decimal, while the import
                        // component passes decimal then delimiter to its CSV reader.
                        Export.ExportCSV_Basic(this, input_inkobjects, full_path, export_delimiter, export_decimal);
                        break;

                    case ".json":
                        label = "JSON";
                        if (!labels.Contains(label)) labels.Add(label);
                        Export.ExportJson_Basic(this, input_inkobjects, full_path, export_decimal);
                        break;

                    case ".xml":
                        label = "XML";
                        if (!labels.Contains(label)) labels.Add(label);
                        Export.ExportXML_Basic(this, input_inkobjects, full_path, export_decimal);
                        break;

                    default:
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please name your file with one of the supported extensions: *.csv, *.json or *.xml");
                        break;
                }
            }
        }

        protected override void AfterSolveInstance()
        {
            string message = "";
            foreach (string item in labels)
            {
                message = message + item +"\n";
            }
            Message = message;
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {                     
            Menu_AppendSeparator(menu);

            ToolStripMenuItem decimalItem = Menu_AppendItem(menu, "Set decimal separator");
            Menu_AppendTextItem(decimalItem.DropDown, export_decimal, null, SetDecimalSeparator, true);

            ToolStripMenuItem delimiterItem = Menu_AppendItem(menu, "Set delimiter character (csv)");
            Menu_AppendTextItem(delimiterItem.DropDown, export_delimiter, null, SetDelimiterCharacter, true);

            Menu_AppendSeparator(menu);

            Menu_AppendItem(menu, Constants.openexplorerlabel, Menu_OpenFileLocation, Properties.Resources.welredex_blue);
            Menu_AppendItem(menu, Constants.openfilelabel, Menu_OpenFile, Properties.Resources.welredex_blue);
        }

        private void Menu_StreamPathClicked(object sender, EventArgs e)
        {
            OpenFileDialog(sender);
        }


        /// <summary>
        /// Empty text is ignored, so the separator never becomes blank; a new value expires the
        /// solution, which rewrites the file at once while the export toggle is on. The delimiter
        /// setter below keeps the same rules.
        /// </summary>
        private void SetDecimalSeparator(GH_MenuTextBox sender, string newText)
        {
            if (!String.IsNullOrEmpty(newText))
            {
                export_decimal = newText;
                ExpireSolution(true);
            }

        }

        private void SetDelimiterCharacter(GH_MenuTextBox sender, string newText)
        {
            if (!String.IsNullOrEmpty(newText))
            {
                export_delimiter = newText;
                ExpireSolution(true);
            }
        }

        /// <summary>
        /// When the file exists, explorer's "/select," switch opens the folder with the file
        /// highlighted; otherwise only the stored folder opens.
        /// </summary>
        void Menu_OpenFileLocation(Object sender, EventArgs e)
        {
            string full_path = Path.Combine(save_folder, save_name);
            if (File.Exists(full_path))
            {
                string arg = "/select, \"" + full_path + "\"";
                Process.Start("explorer.exe", arg);
            }
            else
            {
                Process.Start("explorer.exe", save_folder);
            }
        }

        /// <summary>
        /// Hands the quoted full path to explorer, which opens the file with its associated
        /// program; the quotes keep paths with spaces in one piece, and a missing file shows a
        /// warning box instead.
        /// </summary>
        void Menu_OpenFile(Object sender, EventArgs e)
        {
            string full_path = Path.Combine(save_folder, save_name);
            if (File.Exists(full_path))
            {
                string arg = "\"" + full_path + "\"";
                Process.Start("explorer", arg);
            }
            else
            {
                MessageBox.Show("The requested file could not be found.", "Welredex", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Settings go into a "CustomData" sub-chunk before the base data, and Read finds them in
        /// that chunk under the same keys, so a renamed key must change in both places.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            GH_IWriter custom_chunk = writer.CreateChunk("CustomData");
            custom_chunk.SetString("save_name", save_name);
            custom_chunk.SetString("save_folder", save_folder);
            custom_chunk.SetString("save_extension", save_extension);
            custom_chunk.SetString("export_decimal", export_decimal);
            custom_chunk.SetString("export_delimiter", export_delimiter);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // Each item is checked before it is read, so a missing key keeps the field's default.
            // A missing chunk keeps all the defaults.
            GH_IReader custom_chunk = reader.FindChunk("CustomData");
            if (custom_chunk == null) return base.Read(reader);
            if (custom_chunk.ItemExists("save_name")) save_name = custom_chunk.GetString("save_name");
            if (custom_chunk.ItemExists("save_folder")) save_folder = custom_chunk.GetString("save_folder");
            if (custom_chunk.ItemExists("save_extension")) save_extension = custom_chunk.GetString("save_extension");
            if (custom_chunk.ItemExists("export_decimal")) export_decimal = custom_chunk.GetString("export_decimal");
            if (custom_chunk.ItemExists("export_delimiter")) export_delimiter = custom_chunk.GetString("export_delimiter");
            return base.Read(reader);
        }

        /// <summary>
        /// The starting folder is the stored folder if it exists, else the folder of the saved
        /// Grasshopper document, else the user profile. A chosen folder replaces save_folder and
        /// expires the solution. The next solve then reassigns save_folder from the Dir input once
        /// the filename passes its check.
        /// </summary>
        private void OpenFileDialog(object sender)
        {
            string initialDirectory = "";

            string homeDir = Path.GetDirectoryName(OnPingDocument().FilePath);
            if (string.IsNullOrWhiteSpace(homeDir))
            {
                initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            }
            else
            {
                initialDirectory = homeDir;
            }

            if (!string.IsNullOrWhiteSpace(save_folder) && Directory.Exists(save_folder))
            {
                initialDirectory = save_folder;
            }

            CommonOpenFileDialog folderDialog = new CommonOpenFileDialog();
            folderDialog.Title = "Select directory to which to export the file";
            folderDialog.InitialDirectory = initialDirectory;
            folderDialog.IsFolderPicker = true;
            if (folderDialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                if (!string.IsNullOrWhiteSpace(folderDialog.FileName))
                {
                    save_folder = folderDialog.FileName;
                    ExpireSolution(true);
                }
            }
        }

        protected override string HtmlHelp_Source()
        {
            return new GUI.Welredex_HtmlFormatter(this, Name, Description, GenerateParameterHelp(), Constants.website).HtmlFormat();
        }
    }
}
