/*
 * Outputs a local directory path that the user picks in a folder dialog, opened either from the
 * component's button or from its context menu. The choice is held in directory_string.
 * SolveInstance checks that the directory still exists before it outputs the path. Write and Read
 * store the path in a "CustomData" chunk so it is kept with the document. The context menu can
 * also open the chosen directory in Windows Explorer. Each time the dialog closes, the solution is
 * expired so the output refreshes.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Welredex.Data.GUI;
using Welredex.Data.Params;
using Rhino;
using Ookii.Dialogs.WinForms;

using GH_IO;
using GH_IO.Serialization;

namespace Welredex.Data.Components
{
    public class Component_FolderPath : GH_Component
    {

        protected override Bitmap Icon
        {
            get
            {
                return Properties.Resources.data_folderpath;
            }
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quinary; }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("6257f2a2-222c-48e2-90c7-e7ee1f6490de"); }
        }

        /// <summary>
        /// Empty means nothing has been chosen yet; SolveInstance then reports an error and Write
        /// stores no entry.
        /// </summary>
        private string directory_string = "";

        public Component_FolderPath()
          : base("Directory Path", "Path", "Select a local directory and return its path.",
            Constants.uiCategory, Constants.uiSubcategory)
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Directory Path", "Dir", "Directory Path of the selected directory.", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The check runs at every solve, so a folder removed after it was chosen gives an
            // error instead of a path that no longer exists.
            if (directory_string != "")
            {
                if (!Directory.Exists(directory_string))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The chosen directory does not exist.");
                    return;
                }

                DA.SetData(0, directory_string);
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No directory path was selected.");
            }

        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendSeparator(menu);
            // The menu item, like the button wired in CreateAttributes, goes through
            // Dialog_SelectDirectory.
            Menu_AppendItem(menu, "Select directory...", Menu_Dialog_SelectDirectory, Properties.Resources.welredex_blue, true);
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Open directory in explorer...", Menu_Explorer_OpenDirectory, Properties.Resources.welredex_blue, true);
        }
        
        /// <summary>
        /// Picks the dialog's starting folder in this order: the current selection if it exists,
        /// then the folder of the saved document, then an empty path. A chosen starting folder
        /// always gets a trailing backslash.
        /// </summary>
        void Dialog_SelectDirectory(Object sender)
        {
            string docDir = Path.GetDirectoryName(OnPingDocument().FilePath);
            string openDialogDir = Environment.SpecialFolder.Personal.ToString();

            //check if current directory is valid --> open there
            //else check if document is saved --> open there
            //otherwise open in personal

            if (Directory.Exists(directory_string))
            {
                openDialogDir = directory_string;
                openDialogDir = openDialogDir.EndsWith("\\") ? openDialogDir : openDialogDir + "\\";
            }
            else
            {
                if (OnPingDocument().IsFilePathDefined)
                {
                    openDialogDir = Path.GetDirectoryName(OnPingDocument().FilePath);
                    openDialogDir = openDialogDir.EndsWith("\\") ? openDialogDir : openDialogDir + "\\";
                }
                else
                {
                    openDialogDir = "";
                }
            }
            
            var folderDialog = new VistaFolderBrowserDialog();

            folderDialog.SelectedPath = openDialogDir;

            // Only a confirmed folder is stored; a cancelled dialog keeps the current path.
            if (folderDialog.ShowDialog() == DialogResult.OK)
                directory_string = folderDialog.SelectedPath;

            // Runs even when the dialog was cancelled, so the component re-solves with the
            // unchanged path.
            ExpireSolution(true);

        }

        private void Menu_Dialog_SelectDirectory(Object sender, EventArgs e)
        {
            Dialog_SelectDirectory(sender);
        }

        private void Menu_Explorer_OpenDirectory(Object sender, EventArgs e)
        {

            if (Directory.Exists(directory_string))
            {
                // A trailing backslash would escape the closing quote, so it is left off.
                string cmdDir = directory_string.TrimEnd('\\');
                // Builds the Explorer argument string, e.g. /open, "C:\data"; the quotes keep
                // paths with spaces together as one argument.
                string cmdNavigate = "/open, " + "\"" + cmdDir + "\"";
                System.Diagnostics.Process.Start("explorer.exe", cmdNavigate);
            }
            else
            {
                MessageBox.Show("As the chosen directory does not exist, it cannot be opened in Explorer.");
            }

        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            GH_IWriter chunk = writer.CreateChunk("CustomData");

            // The chunk is always created, but a null or empty path writes no "save_folder" entry,
            // so Read then leaves directory_string at its "" default.
            if (directory_string != null && directory_string != "") chunk.SetString("save_folder", directory_string);

            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            GH_IReader chunk = reader.FindChunk("CustomData");

            // The stored path is only taken when the entry exists; otherwise the current value is
            // kept.
            if (chunk.ItemExists("save_folder"))
                directory_string = chunk.GetString("save_folder");

            return base.Read(reader);
        }

        public override void CreateAttributes()
        {
            ButtonComponentAttributes attributes = new ButtonComponentAttributes(this);
            attributes.btnText = "Select...";
            // Pressing the button opens the same folder dialog as the menu item.
            attributes.mouseDownEvent += Dialog_SelectDirectory;
            m_attributes = attributes;
        }

        protected override string HtmlHelp_Source()
        {
            return new Welredex_HtmlFormatter(this, Name, Description, GenerateParameterHelp(), Constants.website).HtmlFormat();
        }
    }
}
