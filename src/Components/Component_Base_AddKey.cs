/*
 * Adds new keys with values to a copy of each incoming inkObject. Input 0 carries the object, and
 * every input from index 1 onward is a variable key input whose nickname becomes the key.
 * BeforeSolveInstance checks that every key name is a valid variable name and that no new key
 * repeats another new key or a key already on any incoming object. Any failure clears m_valid, and
 * SolveInstance then outputs nothing for the whole solution. Keys whose input had no data are
 * gathered across iterations and reported once as a warning in AfterSolveInstance.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Welredex.Data.Params;
using Rhino.Geometry;
using Rhino;
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Welredex.Data.GUI;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Attributes;
using System.Drawing;
namespace Welredex.Data.Components
{
    public class Component_Base_AddKey : GH_Component, IGH_VariableParameterComponent
    {


        /// <summary>
        /// Returns the raw nicknames of the key inputs and skips index 0, the inkObject input;
        /// these are the exact strings written as keys.
        /// </summary>
        private List<string> AllNewInputNames
        {
            get
            {
                List<string> inputNames = new List<string>();
                for (int i = 1; i < Params.Input.Count; i++)
                {
                    inputNames.Add(Params.Input[i].NickName);
                }

                return inputNames;
            }
        }
        /// <summary>
        /// Reset to true at the start of each solution; a single invalid or repeated name makes
        /// every SolveInstance call of that solution write nothing.
        /// </summary>
        private bool m_valid;


        protected override Bitmap Icon
        {
            get
            {
                return Properties.Resources.data_add;
            }
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("3cb87a97-bcdd-4a18-a491-4144d3963610"); }
        }


        List<string> no_data_received = new List<string>();
        public Component_Base_AddKey()

          : base("					Add Key", "Add Key", "Add key and corresponding value to an existing inkObject.",
            Constants.uiCategory, Constants.uiSubcategory)
        {
            // The handler does nothing here but is virtual, so a derived component can react to
            // parameter changes.
            Params.ParameterChanged += OnParameterChanged;
        }


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_InkObject(), Welredex.Data.Params.Constants.InkObject.name, Welredex.Data.Params.Constants.InkObject.nickname, Welredex.Data.Params.Constants.InkObject.description, GH_ParamAccess.item);
            // The first key input starts as "key_1"; further ones come from CreateParameter.
            pManager.AddParameter(new KeyInput("key_1") { Access = GH_ParamAccess.item });
        }
        

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_InkObject(), Welredex.Data.Params.Constants.InkObject.name, Welredex.Data.Params.Constants.InkObject.nickname, Welredex.Data.Params.Constants.InkObject.description, GH_ParamAccess.item);
        }

        protected override void BeforeSolveInstance()
        {
            m_valid = true;
            // Keys without data are gathered over the whole solution and reported once after it.
            no_data_received = new List<string>();
            for (int i = 1; i < Params.Input.Count; i++)
            {

                // Validation runs on the converted variable-name form, while the unconverted
                // nickname is the key that is stored.
                string key = GH_Convert.ToVariableName(Params.Input[i].NickName);
                if (!GH_ExpressionParser.IsValidVariableName(key))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, string.Format(Messages.invalid_key_name, key));
                    m_valid = false;
                }
            }

            //combine names
            List<string> existingInputs = new List<string>();

            // The cast depends on input 0 being the Param_InkObject registered above.
            GH_Structure<GH_InkObject> set = (GH_Structure<GH_InkObject>)Params.Input[0].VolatileData;
            // Keys shared by several incoming objects are listed only once, so objects that merely
            // have the same keys never trigger the repeat error.
            foreach (GH_InkObject ob in set.AllData(true))
            {
                foreach (string memberKey in ob.Value.MemberDict.Keys)
                {
                    if (!existingInputs.Contains(memberKey))
                    {
                        existingInputs.Add(memberKey);
                    }
                }
            }

            foreach (string newInputKey in AllNewInputNames)
            {
                existingInputs.Add(newInputKey);
            }

            // Example: incoming keys a and b with key inputs b and c give a, b, b, c; Distinct
            // counts 3 against 4, so the error is raised. Two inputs both named c are caught the
            // same way.
            if (existingInputs.Distinct().Count() != existingInputs.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Messages.keynames__cannot_be_repeated);
                m_valid = false;
            }


            // Keeps every key input optional with item access, so an input left without data does
            // not block the solve and is recorded as empty instead.
            VariableParameterMaintenance();
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (m_valid)
            {

                InkObject duplicateData = null;

                GH_InkObject in_ob = null;
                DA.GetData(0, ref in_ob); 

                if (in_ob != null)
                {
                    duplicateData = in_ob.Value.Duplicate();
                }
                // Without an incoming object there is nothing to add keys to, so this item gives
                // no output.
                if (duplicateData == null) return;

                for (int i = 1; i < Params.Input.Count; i++)
                {
                    IGH_Goo value = null;
                    DA.GetData(i, ref value);

                    // An empty input still adds its key with an empty GH_ObjectWrapper, so the
                    // output has the same key set whichever inputs have data.
                    if (value == null)
                    {
                        KeyInput ki = Params.Input[i] as KeyInput;
                        string key = ki.NickName;
                        if (!no_data_received.Contains(key))
                        {
                            no_data_received.Add(key);
                        }

                        // BeforeSolveInstance has already rejected any name found on an incoming
                        // object or repeated among the inputs, so each Add here receives a new
                        // key.
                        duplicateData.MemberDict.Add(key, new GH_ObjectWrapper());
                        // The input's Bakable and Visible settings go into the Bakability and
                        // Visibility maps under the same key as the value.
                        duplicateData.Bakability.Add(key, ki.Settings["Bakable"]);
                        duplicateData.Visibility.Add(key, ki.Settings["Visible"]);
                    }
                    else
                    {
                        KeyInput ki = Params.Input[i] as KeyInput;
                        string key = ki.NickName;
                        // Set from the runtime goo type on every iteration, so the last item
                        // decides: a GH_Point sets it true, a GH_Number false.
                        ki.HasGeometry = typeof(IGH_GeometricGoo).IsAssignableFrom(value.GetType());


                        duplicateData.MemberDict.Add(key, value);
                        duplicateData.Bakability.Add(key, ki.Settings["Bakable"]);
                        duplicateData.Visibility.Add(key, ki.Settings["Visible"]);
                    }

                }

                if (duplicateData != null)
                {
                    
                    GH_InkObject ob = new GH_InkObject(duplicateData);
                    DA.SetData(0, ob);
                }
            }

        }

        protected override void AfterSolveInstance()
        {
            if (no_data_received.Count > 0)
            {
                // Example: if key_2 and key_4 received nothing, the warning lists "key_2, key_4".
                string key_list = string.Join(", ", no_data_received.ToArray());
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, string.Format(Messages.add__no_values_received, key_list));
            }

        }
        protected virtual void OnParameterChanged(object sender, GH_ParamServerEventArgs e)
        {

        }




        /// <summary>
        /// Only inputs can be added; the single inkObject output stays fixed.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            if (side != GH_ParameterSide.Input)
                return false;

            return true;
        }
        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            if (side != GH_ParameterSide.Input)
                return false;

            // Removal stops once only the object input and one key input remain.
            return (Params.Input.Count > 2);
        }
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            // The number follows the input count, not the insert position: with the object and two
            // keys, Count is 3 and the new input is "key_3".
            int keyCount = Params.Input.Count;
            return new KeyInput("key_" + keyCount);
        }
        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }
        public void VariableParameterMaintenance()
        {

            for (int i = 1; i < Params.Input.Count; i++)
            {
                var p = Params.Input[i];
                p.Optional = true;
                p.Access = GH_ParamAccess.item;
            }
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            return base.Read(reader);
        }

        protected override string HtmlHelp_Source()
        {
            return new Welredex_HtmlFormatter(this, Name, Description, null, Constants.website).HtmlFormat();

        }
    }
}
