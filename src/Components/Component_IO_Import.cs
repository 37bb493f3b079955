/*
 * Reads inkObjects from a CSV, JSON or XML file named by the Filename input inside the folder
 * given by the Dir input, and outputs them as a list. There is no toggle, so every solution in
 * which the folder and file exist reads the file again, picking the Import routine by the
 * lowercased extension. The decimal separator and CSV delimiter come from menu text boxes and are
 * stored with the document. The format label list is reset before each solution, filled during it
 * and joined into the component message after it.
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
    public class Component_IO_Import : GH_Component
    {
        public override Guid ComponentGuid => new Guid("6340d68d-54dc-4732-b223-6c64bfe7bcba");
        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        protected override Bitmap Icon => Properties.Resources.data_import;
        /// <summary>
        /// Folder and name from the last solution, reused by the menu's open actions; only the
        /// folder and the two separators are saved with the document.
        /// </summary>
        private string save_name = "";
        private string save_folder = "";
        private string import_decimal = ",";
        private string import_delimiter = ";";

        private List<string> labels = new List<string>();

        public Component_IO_Import() : base("Import", "Import", "Import inkObjects from a text file (csv, xml, json).", Constants.uiCategory, Constants.uiSubcategory) { }

        /// <summary>
        /// The two open items in the menu take their enabled state from this flag, which starts
        /// false.
        /// </summary>
        bool _enable_file_redirect = false;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Filename", "Name", $"Name of the file from which the file should be serialized to inkObjects.", GH_ParamAccess.item);
            pManager.AddTextParameter("Directory Path", "Dir", "Folder directory where the file is saved.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // List access means each solution outputs one flat list of everything read from its
            // file.
            pManager.AddParameter(new Params.Param_InkObject(), Welredex.Data.Params.Constants.InkObject.name, Welredex.Data.Params.Constants.InkObject.nickname, Welredex.Data.Params.Constants.InkObject.description, GH_ParamAccess.list);
        }

        protected override void BeforeSolveInstance()
        {
            Message = "";
            labels = new List<string>();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string input_filename = "";
            string input_directory_path = "";

            DA.GetData(0, ref input_filename);
            DA.GetData(1, ref input_directory_path);

            if (input_filename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Filename contains invalid characters.");
                return;
            }

            // Stored before the folder checks, so the menu path follows the latest inputs even
            // when this solution stops early.
            save_name = input_filename;
                      
            if (input_directory_path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Directory path contains invalid characters.");
                return;
            }

            save_folder = input_directory_path;
            

            string full_path = Path.Combine(save_folder, save_name);


            // An empty Dir input fails here, because Directory.Exists is false for an empty
            // string, so a bare filename is never looked up relative to the working directory.
            if (!Directory.Exists(save_folder))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Destination directory does not exist. Please select a valid destination directory.");
                return;
            }


            AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Selected directory: \n" + save_folder);

            // Starts empty, so an unrecognised extension such as "data.txt" reaches the default
            // case and outputs an empty list with no error message.
            List<GH_InkObject> properties = new List<GH_InkObject>();

            if (File.Exists(full_path))
            {
                string label = "";

                // Lowercasing lets "Data.JSON" match the ".json" case.
                string ext = Path.GetExtension(full_path).ToLower();

                switch (ext)
                {
                    case ".csv":
                        label = "CSV";
                        // Deduplicated because several Name or Dir items make SolveInstance run
                        // several times per solution; reading two CSV files still shows "CSV"
                        // once.
                        if (!labels.Contains(label)) labels.Add(label);
                        // The argument order is decimal then delimiter, the reverse of the export
                        // component's CSV call, so swapping them would swap the meaning of the two
                        // settings.
                        properties = Import.ImportCSV_Basic(this, full_path, import_decimal, import_delimiter);
                        break;

                    case ".json":
                        label = "JSON";
                        if (!labels.Contains(label)) labels.Add(label);
                        // The JSON and XML readers get only the decimal separator; the delimiter
                        // applies to CSV alone.
                        properties = Import.ImportJson_Basic(this, full_path, import_decimal);
                        break;

                    case ".xml":
                        label = "XML";
                        if (!labels.Contains(label)) labels.Add(label);
                        properties = Import.ImportXML_Basic(this, full_path, import_decimal);
                        break;
                    default:
                        break;
                }


                // The output is set only when the file exists; otherwise the error below is raised
                // and the output stays empty.
                DA.SetDataList(0, properties);
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The requested file could not be found.");
            }
        }

        protected override void AfterSolveInstance()
        {
            string message = "";
            foreach (string item in labels)
            {
                message = message + item + "\n";
            }
            Message = message;
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            ToolStripMenuItem decimalItem = Menu_AppendItem(menu, "Set decimal separator");
            Menu_AppendTextItem(decimalItem.DropDown, import_decimal, null, SetDecimalSeparator, true);

            ToolStripMenuItem delimiterItem = Menu_AppendItem(menu, "Set delimiter character (csv)");
            Menu_AppendTextItem(delimiterItem.DropDown, import_delimiter, null, SetDelimiterCharacter, true);

            Menu_AppendSeparator(menu);

            Menu_AppendItem(menu, Constants.openexplorerlabel, Menu_OpenFileLocation, Properties.Resources.welredex_blue, _enable_file_redirect);
            Menu_AppendItem(menu, Constants.openfilelabel, Menu_OpenFile, Properties.Resources.welredex_blue, _enable_file_redirect);
        }

        private void Menu_StreamPathClicked(object sender, EventArgs e)
        {
            OpenFileDialog(sender);
        }


        /// <summary>
        /// Empty text is ignored; a new value expires the solution, so the file is read again with
        /// the new separator. The delimiter setter follows the same rules.
        /// </summary>
        private void SetDecimalSeparator(GH_MenuTextBox sender, string newText)
        {
            if (!String.IsNullOrEmpty(newText))
            {
                import_decimal = newText;
                ExpireSolution(true);
            }

        }

        private void SetDelimiterCharacter(GH_MenuTextBox sender, string newText)
        {
            if (!String.IsNullOrEmpty(newText))
            {
                import_delimiter = newText;
                ExpireSolution(true);
            }
        }

        /// <summary>
        /// When the file exists, explorer opens the folder with it selected; otherwise only the
        /// stored folder opens.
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
        /// Opens the file through explorer with its path quoted so spaces survive; a missing file
        /// shows a warning box.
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
        /// These items are written straight on the root writer after the base data rather than in a
        /// sub-chunk, and save_name is not stored; Read must look up the same keys at the root.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            bool rc = base.Write(writer);
            writer.SetString("save_folder", save_folder);
            writer.SetString("import_decimal", import_decimal);
            writer.SetString("import_delimiter", import_delimiter);
            return rc;
        }

        public override bool Read(GH_IReader reader)
        {
            bool rc = base.Read(reader);
            // An older file without these items keeps the defaults.
            if (reader.ItemExists("save_folder")) save_folder = reader.GetString("save_folder");
            if (reader.ItemExists("import_decimal")) import_decimal = reader.GetString("import_decimal");
            if (reader.ItemExists("import_delimiter")) import_delimiter = reader.GetString("import_delimiter");
            return rc;
        }


        /// <summary>
        /// The starting folder is the stored folder if it exists, else the saved document's folder,
        /// else the user profile. A chosen folder sets save_folder and expires the solution, whose
        /// next run reassigns save_folder from the Dir input.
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
            folderDialog.Title = "Select directory from which to load the file";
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
