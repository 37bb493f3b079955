/*
 * Returns a copy of an inkObject with the chosen keys and their values removed.
 * BeforeSolveInstance collects every key present in the incoming objects and refreshes each
 * KeySelect input's choices with them. SolveInstance duplicates each object, takes the distinct
 * non-empty nicknames of the key inputs, and calls RemoveKey on the duplicate for each one. After
 * a solve, any wires on the key inputs are removed by a scheduled callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Attributes;
using Grasshopper;
using Newtonsoft.Json;
using GH_IO;
using GH_IO.Serialization;
using Rhino.DocObjects;
using Rhino.Geometry;
using GH_Serialization = GH_IO.Serialization;

using Welredex.Data.Params;
using Welredex.Data.GUI;
using Welredex.Data.Properties;

namespace Welredex.Data.Components
{
    public class Component_Base_RemoveKey : GH_Component, IGH_VariableParameterComponent
    {
        protected override Bitmap Icon
        {
            get { return Resources.data_remove; }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("84ce9b81-6967-4d8e-bcd6-cd8d742a64c4"); }
        }

        /// <summary>
        /// Distinct non-empty key names for the item currently being solved. It is rebuilt on every
        /// SolveInstance call, so after a solution it holds the last item's list.
        /// </summary>
        public List<string> keysToDelete = new List<string>();
        /// <summary>
        /// Union of the keys seen in the current inputs. It supplies choices to existing and newly
        /// created key inputs.
        /// </summary>
        public List<string> possible_keynames = new List<string>();

        public Component_Base_RemoveKey()
            : base("\t\t\tRemove Key", "Remove Key", "Remove specific keys and corresponding values from an inkObject.",
                Constants.uiCategory, Constants.uiSubcategory)
        {
        }

        /// <summary>
        /// If the list is empty, "" is added to the caller's list so KeySelect has at least one
        /// entry. Optional tree access lets the component solve while the input is unwired.
        /// </summary>
        public static KeySelect GetNewInputParameter(List<string> keynames)
        {
            if (keynames.Count == 0)
            {
                keynames.Add("");
            }
            KeySelect inputparam = new KeySelect(keynames)
            {
                hideBullet = true,
                Optional = true,
                Access = GH_ParamAccess.tree
            };
            return inputparam;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            //custom
            pManager.AddParameter(new Param_InkObject(), Welredex.Data.Params.Constants.InkObject.name, Welredex.Data.Params.Constants.InkObject.nickname, Welredex.Data.Params.Constants.InkObject.description, GH_ParamAccess.item);
            //variable
            pManager.AddParameter(GetNewInputParameter(possible_keynames), "", "", "", GH_ParamAccess.tree);

            // Marks the first key input optional right after it is registered.
            VariableParameterMaintenance();
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_InkObject(), Welredex.Data.Params.Constants.InkObject.name, Welredex.Data.Params.Constants.InkObject.nickname, Welredex.Data.Params.Constants.InkObject.description, GH_ParamAccess.item);
        }

        protected override void BeforeSolveInstance()
        {
            VariableParameterMaintenance();
            // Rebuilt on every solution so choices reflect only the objects now connected.
            possible_keynames = new List<string>();

            // update possible keynames
            GH_Structure<GH_InkObject> InkObjectTree = (GH_Structure<GH_InkObject>)Params.Input[0].VolatileData;
            // AllData(true) skips nulls. Keys keep first-seen order with duplicates dropped, so
            // {a,b} and {b,c} yield [a,b,c].
            foreach (GH_InkObject inkObject in InkObjectTree.AllData(true))
            {
                foreach (string keyname in inkObject.Value.MemberDict.Keys)
                {
                    if (!possible_keynames.Contains(keyname))
                    {
                        possible_keynames.Add(keyname);
                    }
                }
            }

            // Index 0 is the inkObject input, so key inputs start at 1.
            for (int k = 1; k < Params.Input.Count; k++)
            {
                KeySelect param = Params.Input[k] as KeySelect;
                param.hideBullet = true;

                param.CreateAttributes();
                // Refreshes this input's selectable names with the list just gathered.
                param.Update(possible_keynames);
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_InkObject tInkObject = new GH_InkObject();
            // The return value is not checked here, so the steps below run on whatever tInkObject
            // holds after the call.
            DA.GetData(0, ref tInkObject);

            // deep copy of tInkObject
            GH_InkObject resultInkObject = new GH_InkObject(tInkObject.Value.Duplicate());

            // get keys to delete
            keysToDelete = new List<string>();
            // Each key input contributes its nickname as the key to delete.
            for (int k = 1; k < Params.Input.Count; k++)
            {
                KeySelect param = Params.Input[k] as KeySelect;
                string keyName = param.NickName;

                // Empty names are skipped and repeats are kept once: nicknames "a","a","" delete
                // only "a".
                if (!keysToDelete.Contains(keyName) && keyName != "")
                {
                    keysToDelete.Add(keyName);
                }
            }

            // delete keys
            foreach (string key in keysToDelete)
            {
                // Removal acts on the duplicate, so the incoming object keeps all its keys.
                resultInkObject.Value.RemoveKey(key);
            }

            DA.SetData(0, resultInkObject);
        }

        protected override void AfterSolveInstance()
        {
            // automatically remove all input sources after solve
            bool inputsource = false;
            // Looks for any wired key input; the inkObject input at index 0 is not counted.
            for (int k = 1; k < Params.Input.Count; k++)
            {
                if (Params.Input[k].SourceCount > 0)
                {
                    inputsource = true;
                }
            }
            if (inputsource)
            {
                // The callback runs before the scheduled solution, about 10 ms later, so that
                // solution sees the key inputs unwired.
                OnPingDocument().ScheduleSolution(10, ScheduleCallback);
            }
        }

        private void ScheduleCallback(GH_Document doc)
        {
            for (int k = 1; k < Params.Input.Count; k++)
            {
                // Only the key inputs are unwired; the inkObject source remains.
                Params.Input[k].RemoveAllSources();
            }
        }

        protected virtual void OnParameterChanged(object sender, GH_ParamServerEventArgs e)
        {

        }

        public override bool Write(GH_IWriter writer)
        {
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            return base.Read(reader);
        }

        // METHODS FOR VARIABLE INPUT PARAMETERS

        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Inputs can be added; the output side is fixed.
            return (side == GH_ParameterSide.Input);
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // Keeps at least one key input alongside the inkObject input.
            return (side == GH_ParameterSide.Input && Params.Input.Count > 2);
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            // The new input starts with the names from the latest BeforeSolveInstance.
            KeySelect input_param = GetNewInputParameter(possible_keynames);
            return input_param;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }

        public void VariableParameterMaintenance()
        {
            // Only sets the optional flag here; attributes are rebuilt in BeforeSolveInstance
            // instead.
            for (int i = 1; i < Params.Input.Count; i++)
            {
                Params.Input[i].Optional = true;
            }
        }

        public override void CreateAttributes()
        {
            m_attributes = new KeySelectComponentAttributes(this);
        }

        protected override string HtmlHelp_Source()
        {
            Welredex_HtmlFormatter formatter = new Welredex_HtmlFormatter(this, Name, Description, null, Constants.website);
            return formatter.HtmlFormat();
        }
    }
}
