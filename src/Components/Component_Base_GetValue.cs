/*
 * Reads values out of inkObjects by key, with one output entry per key input. BeforeSolveInstance
 * runs first and gathers every key name found in the incoming objects. It pushes that list into
 * each KeySelect input and stores it for inputs added later. SolveInstance then runs once per
 * inkObject and looks up each input's nickname in the object's MemberDict. Keys it cannot find are
 * collected in nonexistingkeys, and AfterSolveInstance reports them once. AfterSolveInstance also
 * schedules a callback that unwires the key inputs.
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
    public class Component_Base_GetValue : GH_Component, IGH_VariableParameterComponent
    {
        protected override Bitmap Icon
        {
            get { return Resources.data_get_value; }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("3ecaeec7-9621-4a43-9174-ed7503f4ac17"); }
        }

        private List<string> stored_columnNames = new List<string>();
        /// <summary>
        /// Key names asked for but absent in at least one object during the current solution. Reset
        /// in BeforeSolveInstance, filled by every SolveInstance call, and reported in
        /// AfterSolveInstance.
        /// </summary>
        public List<string> nonexistingkeys = new List<string>();
        /// <summary>
        /// Union of the keys found in the current input objects. It feeds the KeySelect choices and
        /// any key input created later.
        /// </summary>
        public List<string> possible_keynames = new List<string>();

        public Component_Base_GetValue()
            : base("\t\tGet Value", "Get Value", "Reads value from inkObject by key.",
                Constants.uiCategory, Constants.uiSubcategory)
        {
        }

        /// <summary>
        /// An empty list gets one "" entry added to the list passed in, so possible_keynames itself
        /// holds that entry. KeySelect therefore always receives at least one name. The input is
        /// optional, so the component still solves with nothing wired to it.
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

            // Runs once the default key input exists, so its attributes are built right away.
            VariableParameterMaintenance();
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Welredex.Data.Params.Constants.Values.name, Welredex.Data.Params.Constants.Values.nickname, Welredex.Data.Params.Constants.Values.description, GH_ParamAccess.list);
        }

        protected override void BeforeSolveInstance()
        {
            // Applies the optional flag and attributes to inputs added or restored since the last
            // solution, before their choices are refreshed below.
            VariableParameterMaintenance();
            possible_keynames = new List<string>();
            nonexistingkeys = new List<string>();

            // update possible keynames
            GH_Structure<GH_InkObject> InkObjectTree = (GH_Structure<GH_InkObject>)Params.Input[0].VolatileData;
            // AllData(true) skips null items. Names keep first-seen order without duplicates:
            // objects with keys {a,b} and {b,c} give [a,b,c].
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

            // Starts at 1 because input 0 is the inkObject; every later input is a key selector.
            for (int k = 1; k < Params.Input.Count; k++)
            {
                KeySelect param = Params.Input[k] as KeySelect;
                    param.hideBullet = true;
                    param.CreateAttributes();
                    param.Update(possible_keynames);
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // If no inkObject arrives for this iteration, the method returns and nothing is
            // written for it.
            GH_InkObject tInkObject = new GH_InkObject();
            // checking for valid input stream
            if (!DA.GetData(0, ref tInkObject)) { return; }

            // get values for corresponding keynames
            List<IGH_Goo> resultValues = new List<IGH_Goo>();
            for (int k = 1; k < Params.Input.Count; k++)
            {
                if (!(Params.Input[k] is KeySelect param)) { continue; }
                // The lookup key is the input's nickname, not any data flowing through that input.
                string dictkey = param.NickName;

                // check if keyname exists in inkObject
                if (tInkObject.Value.MemberDict.ContainsKey(dictkey))
                {
                    resultValues.Add(tInkObject.Value.MemberDict[dictkey]);
                }
                else
                {
                    // An empty wrapper keeps one entry per key input in input order. With keys
                    // "a","b" and an object holding only "a", the output is [value of a, empty],
                    // and "b" goes into the remark.
                    resultValues.Add(new GH_ObjectWrapper()); // return null, don't throw error
                    if (!nonexistingkeys.Contains(dictkey))
                    {
                        nonexistingkeys.Add(dictkey);
                    }
                }
            }

            // With a single key input, a lone value is output instead of a one-item list, and that
            // input is switched to item access.
            if (Params.Input.Count == 2) // only one keyname parameter
            {
                Params.Input[1].Access = GH_ParamAccess.item; // set access mode to item
                DA.SetData(0, resultValues[0]); // set output
            }
            else
            {
                DA.SetDataList(0, resultValues); // set output
            }
        }

        /// <summary>
        /// Runs once after all items are solved, so each missing key appears once in the remark.
        /// </summary>
        protected override void AfterSolveInstance()
        {
            // remark
            if (nonexistingkeys.Count > 0)
            {
                string nonexistingkeys_string = String.Join(", ", nonexistingkeys.ToArray());
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "One or more requested keys could not be found in one or more inkObjects. A null value has been returned. (" + nonexistingkeys_string + ")");
            }
            
            // automatically remove all input sources after solve
            bool inputsource = false;
            // Checks whether any key input has a wire; input 0 is left out.
            for (int k = 1; k < Params.Input.Count; k++)
            {
                if (Params.Input[k].SourceCount > 0)
                {
                    inputsource = true;
                }
            }
            if (inputsource)
            {
                // Grasshopper calls ScheduleCallback before the scheduled solution starts, about
                // 10 ms later. That solution then runs with the key inputs unwired.
                OnPingDocument().ScheduleSolution(10, ScheduleCallback);
            }
        }

        private void ScheduleCallback(GH_Document doc)
        {
            // Only the key inputs lose their sources; the inkObject wire at index 0 stays.
            for (int k = 1; k < Params.Input.Count; k++)
            {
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
            // Inputs may be added on the input side; the single output is fixed.
            return (side == GH_ParameterSide.Input);
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // The count includes the inkObject input, so at least one key input always remains.
            return (side == GH_ParameterSide.Input && Params.Input.Count > 2);
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            // The new input offers the names gathered by the most recent BeforeSolveInstance.
            KeySelect input_param = GetNewInputParameter(possible_keynames);
            return input_param;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // Removing a key input needs no extra cleanup.
            return true;
        }

        public void VariableParameterMaintenance()
        {
            // Runs at registration and before every solution. It marks each key input optional and
            // rebuilds its attributes.
            for (int i = 1; i < Params.Input.Count; i++)
            {
                Params.Input[i].Optional = true;
                KeySelect param = Params.Input[i] as KeySelect;
                    param.CreateAttributes();
            }
        }

        public override void CreateAttributes()
        {
            // Uses the KeySelect-aware attributes for the component itself.
            m_attributes = new KeySelectComponentAttributes(this);
        }

        protected override string HtmlHelp_Source()
        {
            Welredex_HtmlFormatter formatter = new Welredex_HtmlFormatter(this, Name, Description, null, Constants.website);
            return formatter.HtmlFormat();
        }
    }
}
