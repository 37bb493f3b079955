/*
 * Writes a tree of inkObjects to a binary file when the export toggle is true. Every solve checks
 * that the folder exists, and only an export goes on to validate the filename and add the package
 * extension. The tree is stored in a GH_Archive under the key "inkArchive", which
 * Component_IO_Deserialize reads back. The folder and name are kept in fields for the right-click
 * entry that opens Explorer at the saved file.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Attributes;
using Newtonsoft.Json;
using GH_IO;
using GH_Serialization = GH_IO.Serialization;

using Welredex.Data.Params;
using Welredex.Data.GUI;
using Welredex.Data.Properties;

namespace Welredex.Data.Components
{
    public class Component_IO_Serialize : GH_Component
    {
        protected override Bitmap Icon
        {
            get { return Resources.data_serialize; }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quarternary; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("234901df-7ea8-4edb-8f74-2ed331e51011"); }
        }

        /// <summary>
        /// Raw folder and filename from the latest solve, used only by the Explorer menu. Both are
        /// null before the first solve.
        /// </summary>
        string save_folder = null;
        string save_name = null;

        public Component_IO_Serialize()
            : base("\t\t\tSerialize", "Serialize", "Serialize inkObjects to a binary file.",
                Constants.uiCategory, Constants.uiSubcategory)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_InkObject(), Welredex.Data.Params.Constants.InkObject.name, Welredex.Data.Params.Constants.InkObject.nickname, Welredex.Data.Params.Constants.InkObject.description, GH_ParamAccess.tree);
            pManager.AddTextParameter("Filename", "Name", "Name of the binary file to which the inkObjects should be serialized.", GH_ParamAccess.item);
            pManager.AddTextParameter("Directory Path", "Dir", "Folder directory where the binary file should be saved.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("export", "export", "Toggle to export inkObjects to a binary file (iObj).", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // GH Inputs
            var inkObjects = new GH_Structure<GH_InkObject>();
            // Tree access keeps the branch structure, which the archive preserves.
            DA.GetDataTree(0, out inkObjects);

            string save_name = "";
            DA.GetData(1, ref save_name);
            // The raw inputs are kept for the menu; the name is kept again once the extension is
            // added.
            this.save_name = save_name; // for right-click menu

            string save_folder = "";
            DA.GetData(2, ref save_folder);
            // The field keeps the folder as typed; only the local copy gets the trailing backslash
            // below.
            this.save_folder = save_folder; // for right-click menu

            // validate save_folder
            save_folder = save_folder.EndsWith(@"\") ? save_folder : save_folder + @"\"; // add ending slash if necessary

            bool export = false;
            DA.GetData(3, ref export);

            // check destination folder
            if (!Directory.Exists(save_folder))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Destination directory does not exist. Please select a valid destination folder in the right-click menu of this component.");
                return;
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Destination directory: \n" + save_folder);
            }

            // While the toggle stays true, each solve rewrites the file.
            if (export)
            {

                // check filename
                if ((save_name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Filename contains invalid characters.");
                    return;
                }

                // validate filename
                if (Path.GetExtension(save_name) != Constants.fileExtension)
                {
                    save_name += Constants.fileExtension; // add file extension
                }
                this.save_name = save_name; // for right-click menu


                // Serialize
                GH_IO.Serialization.GH_Archive genericWriter = new GH_IO.Serialization.GH_Archive();
                string save_path = Path.Combine(save_folder, save_name);
                // The key is fixed so the Deserialize component can extract the tree by the same
                // name.
                genericWriter.AppendObject(inkObjects, "inkArchive");
                byte[] bytes = genericWriter.Serialize_Binary();
                // WriteAllBytes replaces any existing file at that path.
                System.IO.File.WriteAllBytes(save_path, bytes);
            }

        }

        //RIGHT MOUSE CLICK FOR FURTHER OPTIONS
        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            GH_DocumentObject.Menu_AppendSeparator(menu);
            GH_DocumentObject.Menu_AppendItem(menu, Constants.openexplorerlabel, Menu_OpenFileLocation, Resources.welredex_blue, true);
        }

        private void OpenFileDialog(object sender)
        {
        }

        private void Menu_StreamPathClicked(Object sender, EventArgs e)
        {
        }


        // Menu Event: OPEN FILE EXPLORER
        private void Menu_OpenFileLocation(object sender, EventArgs e)
        {
            // Does nothing until a solve has stored both fields; when the file is missing, just
            // the folder is opened.
            if (save_folder == null || save_name == null) { return; }
            // Combines the stored raw folder and name; before any export the name may still lack
            // its extension, so the folder is opened instead.
            string full_path = Path.Combine(save_folder, save_name);

            if (System.IO.File.Exists(full_path))
            {
                // Explorer's "/select," argument highlights the file; the quotes protect paths
                // containing spaces.
                string argument = "/select, \"" + full_path + "\"";
                System.Diagnostics.Process.Start("explorer.exe", argument);
            }
            else
            {
                System.Diagnostics.Process.Start("explorer.exe", save_folder);
            }
        }

        protected override string HtmlHelp_Source()
        {
            Welredex_HtmlFormatter formatter = new Welredex_HtmlFormatter(this, Name, Description, GenerateParameterHelp(), Constants.website);
            return formatter.HtmlFormat();
        }
    }
}
