/*
 * Defines a generic, optional, single-item input whose user-editable nickname names a key, and
 * which keeps two flags, Visible and Bakable, in Settings. While HasGeometry is true, the context
 * menu shows both flags as checkable items, and each click flips one and expires the solution so
 * it reruns. Write saves the flags ahead of the base parameter data and Read restores them the
 * same way, so they persist in a saved definition.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

namespace Welredex.Data.Params
{
    /// <summary>
    /// A key input: its nickname is the key name, which the user may rename. While it carries
    /// geometry, its context menu offers whether that geometry is Visible and Bakable.
    /// </summary>
    public class KeyInput : Param_GenericObject
    {
        public bool HasGeometry = false;
        /// <summary>
        /// Both keys must stay in the dictionary, because the menu and Write index them directly
        /// and a missing key throws KeyNotFoundException.
        /// </summary>
        public Dictionary<string, bool> Settings = new Dictionary<string, bool> { { "Visible", true }, { "Bakable", true } };

        public KeyInput(string nickname)
        {
            Name = "Key";
            NickName = nickname;
            Description = "Value for the key named by this input's nickname.";
            Access = GH_ParamAccess.item;
            Optional = true;
            MutableNickName = true;
        }

        public override Guid ComponentGuid => new Guid("0f1c6a3e-5b0d-4f57-9a43-7c2be6c1d9a4");

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            if (HasGeometry)
            {
                Menu_AppendSeparator(menu);
                foreach (string setting in new[] { "Visible", "Bakable" })
                {
                    Menu_AppendItem(menu, setting, (sender, e) =>
                    {
                        Settings[setting] = !Settings[setting];
                        ExpireSolution(true);
                    }, true, Settings[setting]);
                }
            }
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetBoolean("Visible", Settings["Visible"]);
            writer.SetBoolean("Bakable", Settings["Bakable"]);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // An archive lacking one of these items leaves that flag at its default of true.
            if (reader.ItemExists("Visible")) Settings["Visible"] = reader.GetBoolean("Visible");
            if (reader.ItemExists("Bakable")) Settings["Bakable"] = reader.GetBoolean("Bakable");
            return base.Read(reader);
        }
    }
}
