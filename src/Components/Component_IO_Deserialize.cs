/*
 * Loads a tree of inkObjects from a binary file built from a filename and a folder input. The name
 * gets the package extension when it lacks it, and both values are stored in fields. The folder
 * must be non-blank and the combined path must exist before the file is read. The bytes go into a
 * GH_Archive, and the tree is extracted under "inkArchive", the same key the Serialize component
 * writes. A right-click menu entry opens Explorer at the file or its folder, using the stored
 * fields.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Diagnostics;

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
    public class Component_IO_Deserialize : GH_Component
    {
        protected override Bitmap Icon
        {
            get { return Resources.data_deserialize; }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quarternary; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("1c6ea3a7-61df-43dc-a407-27df6cb131e1"); }
        }

        /// <summary>
        /// Folder and name from the latest solve, read by the Explorer menu. Both stay null until a
        /// solve has run.
        /// </summary>
        string save_folder = null;
        string save_name = null;

        public Component_IO_Deserialize()
            : base("\t\tDeserialize", "Deserialize", "Deserialize inkObjects from a binary file.",
                Constants.uiCategory, Constants.uiSubcategory)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Filename", "Name", "Name of the binary file containing serialized inkObjects.", GH_ParamAccess.item);
            pManager.AddTextParameter("Directory Path", "Dir", "Folder directory where the binary file is saved.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_InkObject(), Welredex.Data.Params.Constants.InkObject.name, Welredex.Data.Params.Constants.InkObject.nickname, Welredex.Data.Params.Constants.InkObject.description, GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Get input
            string save_name = "";
            // The locals shadow the fields of the same names; the fields are updated explicitly
            // below.
            DA.GetData(0, ref save_name);

            // The inputs are stored in fields so the right-click "open location" menu can use them
            // later; the name is stored once the extension is added.

            string save_folder = "";
            DA.GetData(1, ref save_folder);

            this.save_folder = save_folder;

            // validate save_name
            if (Path.GetExtension(save_name) != Constants.fileExtension)
            {
                save_name += Constants.fileExtension; // add file extension
            }
            this.save_name = save_name;
            string save_path = Path.Combine(save_folder, save_name);

            // check destination folder
            if (string.IsNullOrWhiteSpace(save_folder))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The directory does not exist. Please select a valid destination directory.");
                return;
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Selected directory: \n" + save_folder);
            }

            // check if file exists
            if (!File.Exists(save_path))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The chosen file does not exist.");
                return;
            }

            // read file
            GH_IO.Serialization.GH_Archive genericReader = new GH_IO.Serialization.GH_Archive();
            GH_Structure<GH_InkObject> readData = new GH_Structure<GH_InkObject>();
            // The whole file is read into memory before it is parsed.
            byte[] bytes = System.IO.File.ReadAllBytes(save_path);
            genericReader.Deserialize_Binary(bytes);
            // The key must match the one used by AppendObject in Component_IO_Serialize, or
            // nothing is extracted into readData.
            genericReader.ExtractObject(readData, "inkArchive");
            DA.SetDataTree(0, readData);
        }

        //RIGHT MOUSE CLICK FOR FURTHER OPTIONS
        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            GH_DocumentObject.Menu_AppendSeparator(menu);
            GH_DocumentObject.Menu_AppendItem(menu, Constants.openexplorerlabel, Menu_OpenFileLocation, Resources.welredex_blue, true);
        }

        // Menu Event: OPEN FILE EXPLORER
        private void Menu_OpenFileLocation(object sender, EventArgs e)
        {
            // The menu does nothing until a solve has set both fields.
            if (save_folder == null || save_name == null) { return; }
            // When the file is missing, Explorer opens the folder instead.
            string full_path = Path.Combine(save_folder, save_name);

            if (System.IO.File.Exists(full_path))
            {
                // The "/select," argument makes Explorer open the folder with the file
                // highlighted; the quotes keep paths with spaces intact.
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
