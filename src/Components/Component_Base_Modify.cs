/*
 * Replaces the values of keys that already exist on a copy of each incoming inkObject.
 * BeforeSolveInstance gathers the union of keys across all incoming objects into possible_keynames
 * and loads that list into every KeySelect input, whose nickname names the key to change.
 * SolveInstance overwrites each named key the object has, using an empty GH_ObjectWrapper when the
 * input has no data, and leaves out keys the object lacks. Missing keys and empty inputs are
 * collected across iterations and reported as remarks in AfterSolveInstance. New inputs from
 * CreateParameter get the key list from the most recent BeforeSolveInstance.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Welredex.Data.Params;
using Welredex.Data.GUI;
using Rhino.Geometry;
using Rhino;
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel.Types;

namespace Welredex.Data.Components
{
    public class Component_Base_Modify : GH_Component, IGH_VariableParameterComponent


    {

        protected override Bitmap Icon
        {
            get
            {
                return Properties.Resources.data_modify_key;
            }
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("057b21ca-00e2-4e7f-a7b3-bd1ae3381f19"); }
        }

        /// <summary>
        /// Requested key names that were absent from at least one incoming object, each listed once
        /// and cleared at the start of every solution.
        /// </summary>
        public List<string> nonexistingkeys = new List<string>();
        /// <summary>
        /// Union of keys over all incoming objects, in order of first appearance; it feeds both the
        /// dropdowns and newly created inputs.
        /// </summary>
        public List<string> possible_keynames = new List<string>();
        /// <summary>
        /// Keys that exist on an object but whose input had no data, each listed once.
        /// </summary>
        public List<string> nonexistingdata = new List<string>();

        /// Constructor
        public Component_Base_Modify()
          : base("				Modify Value", "Modify Value", "Modify the value related to one or more keys of an inkObject.",
            Constants.uiCategory, Constants.uiSubcategory)
        {

        }

        /// <summary>
        /// An empty list gains one empty-string entry before the KeySelect is built. This changes
        /// the caller's own list, so possible_keynames passed from CreateParameter keeps that entry
        /// until the next solution rebuilds it.
        /// </summary>
        public static Params.KeySelect GetNewInputParameter(List<string> keynames)
        {
            if (keynames.Count == 0)
            {
                keynames.Add("");
            }

            KeySelect v = new KeySelect(keynames);
            v.allowInput = true;
            v.Access = GH_ParamAccess.item;
            // Starts with the bullet shown, but BeforeSolveInstance sets hideBullet to true on
            // every solution.
            v.hideBullet = false;
            v.Optional = true;

            return v;
        }

        /// Registers all the input parameters
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_InkObject(), Welredex.Data.Params.Constants.InkObject.name, Welredex.Data.Params.Constants.InkObject.nickname, Welredex.Data.Params.Constants.InkObject.description, GH_ParamAccess.item);
            pManager.AddParameter(Component_Base_GetValue.GetNewInputParameter(possible_keynames), "", "", "", GH_ParamAccess.item);
            VariableParameterMaintenance();
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {   
            pManager.AddParameter(new Param_InkObject(), Welredex.Data.Params.Constants.InkObject.name, Welredex.Data.Params.Constants.InkObject.nickname, Welredex.Data.Params.Constants.InkObject.description, GH_ParamAccess.item);
        }

        
        protected override void BeforeSolveInstance()
        {
            VariableParameterMaintenance();


            nonexistingkeys = new List<string>();
            nonexistingdata = new List<string>();

            //Get Input List
            possible_keynames = new List<string>();
            // The cast depends on input 0 being the Param_InkObject registered above.
            GH_Structure<GH_InkObject> set = (GH_Structure<GH_InkObject>)Params.Input[0].VolatileData;
            foreach (GH_InkObject ob in set.AllData(true))
            {
                foreach (string key in ob.Value.MemberDict.Keys)
                {
                    if (!possible_keynames.Contains(key))
                    {
                        possible_keynames.Add(key);
                    }
                }
            }

            //Update Dropdownlist
            for (int i = 1; i < Params.Input.Count; i++)
            {
                KeySelect v = Params.Input[i] as KeySelect;
                v.hideBullet = true;
                v.allowInput = true;
                // The attributes are rebuilt first, and then Update loads the freshly gathered
                // keys into the input.
                v.CreateAttributes();
                v.Update(possible_keynames);
            }
        }

        /// This is the method that actually does the work.
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_InkObject ih = new GH_InkObject();
            DA.GetData(0, ref ih);
            // The new values are written to the duplicate, which becomes the output.
            InkObject ob = ih.Value.Duplicate();


            for (int i = 1; i < Params.Input.Count; i++)
            {
                KeySelect v = Params.Input[i] as KeySelect;
                string key = v.NickName;

                IGH_Goo gho = null;
                // has_value is false when the input has no data for this iteration.
                bool has_value = DA.GetData(i, ref gho);

                // Example: for an object with keys a and b and inputs a (data 5) and c, a becomes
                // 5, and c is skipped and recorded in nonexistingkeys.
                if (ob.MemberDict.ContainsKey(key))
                {
                    if (!has_value)
                    {
                        if (!nonexistingdata.Contains(key))
                        {
                            nonexistingdata.Add(key);
                        }

                        // An empty input clears the key to an empty wrapper instead of keeping the
                        // old value.
                        ob.MemberDict[key] = new GH_ObjectWrapper();
                    }
                    else
                    {
                        ob.MemberDict[key] = gho;
                    }

                }
                else
                {
                    // A missing key is neither changed nor added; the remark reports it.
                    if (!nonexistingkeys.Contains(key))
                    {
                        nonexistingkeys.Add(key);
                    }
                }
            }

            DA.SetData(0, new GH_InkObject(ob));

        }

        protected override void AfterSolveInstance()
        {
            // These are remarks, so the modified objects are still output.
            if (nonexistingkeys.Count > 0)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "One or more requested keys could not be found in one or more inkObjects. These requested key values have not been changed, nor added, as they do not exist.");

            if (nonexistingdata.Count > 0)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, Messages.change__no_values_received);

        }
        protected virtual void OnParameterChanged(object sender, GH_ParamServerEventArgs e)
        {
            ExpireSolution(true);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            return base.Read(reader);
        }
        #region IGH_VariableParameterComponent functions


        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            return side == GH_ParameterSide.Input;
        }
        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // Removal stops once only the object input and one key input remain.
            return (side == GH_ParameterSide.Input && Params.Input.Count > 2);
        }
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            // Uses the keys gathered by the latest BeforeSolveInstance, or a single empty entry if
            // none were found.
            KeySelect v = GetNewInputParameter(possible_keynames);
            return v;
        }
        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }

        public void VariableParameterMaintenance()
        {

        }
        #endregion


        public override void CreateAttributes()
        {
            m_attributes = new KeyChangeComponentAttributes(this);
        }

        protected override string HtmlHelp_Source()
        {
            return new Welredex_HtmlFormatter(this, Name, Description, null, Constants.website).HtmlFormat();
        }

    }
}
