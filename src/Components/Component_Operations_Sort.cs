/*
 * Sorts a list of inkObjects by the numeric value stored under one selected key, and outputs the
 * sorted values with the objects in matching order. Before each solution, BeforeSolveInstance
 * collects the keys shared by every incoming object and passes them to the KeySelect parameter on
 * input 1. SolveInstance reads that parameter's NickName as the chosen key and converts each
 * object's value for it to a number. If any object lacks the key or holds a non-numeric value, it
 * reports an error and outputs nothing; otherwise SortList orders objects by those numbers.
 * AfterSolveInstance schedules removal of any wires connected to input 1.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Welredex.Data.GUI;
using Welredex.Data.Params;
using Welredex.Data.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Welredex.Data.Components
{
    /// <summary>
    /// Inherits from GH_Component abstract class.
    /// </summary>
    public class Component_Operations_Sort : GH_Component
    {
        /// <summary>
        /// Keys present in every object of input 0, sorted alphabetically; rebuilt in
        /// BeforeSolveInstance and passed to the KeySelect parameter.
        /// </summary>
        public List<string> possible_keynames = new List<string>();
        /// <summary>
        /// Reset for each solve; holds the selected key name once any object cannot supply a number
        /// for it, so it has zero or one entry.
        /// </summary>
        public List<string> non_sortable_keys = new List<string>();
        public List<string> nonexistingkeys = new List<string>();

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.tertiary; }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.data_sort; }
        }
        public override System.Guid ComponentGuid
        {
            get { return new Guid("8320f3b4-57d6-4031-ae4b-d999b868412d"); }
        }

        /// <summary>
        /// The extended help text that HtmlHelp_Source uses in place of the shorter Description.
        /// </summary>
        protected override string HelpDescription
        {
            get
            {
                return Description + " In order for something to be sorted, it must first be comparable. Most types of data are not comparable, " +
                    "Numbers and Strings being pretty much the sole exceptions. If you want to sort other types of data, such as curves, you'll need to " +
                    "create a list of keys first.<BR><BR>\r\n" +
                    "Let's say we want to sort a list of curves by length. The first thing we need to do is create a new list of numbers which represents the length of each curve:<BR><BR>\r\n" +
                    "Curves = {<i>L, XS, M, XXL, S, XL</i>} <BR>\r\n" +
                    "Lengths = {<i>25, 1, 10, 65, 3, 40</i>}<BR><BR>\r\n" +
                    "We can now sort the numbers, while synchronously sorting the curves:<BR><BR>\r\n" +
                    "Lengths = {<i>1, 3, 10, 25, 40, 65</i>}<BR>\r\n" +
                    "Curves = {<i>XS, S, M, L, XL, XXL</i>}";

            }
        }
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor that matches this pattern.
        /// </summary>
        public Component_Operations_Sort() : base("\t\tSort", "Sort", "Sort a list of inkObjects by key values. The key values must be numeric.", Constants.uiCategory, Constants.uiSubcategory)
        {
        }
        /// <summary>
        /// Builds the key selector for input 1. An empty list gets one empty string added so the
        /// selector always has an entry; that entry is added to the caller's list itself, so during
        /// registration possible_keynames is changed as well.
        /// </summary>
        public static KeySelect GetNewInputParameter(List<string> keynames)
        {
            if (keynames.Count == 0)
                keynames.Add("");
            KeySelect parm = new KeySelect(keynames);
            parm.hideBullet = true;
            parm.Optional = true;
            return parm;
        }

        public void VariableParameterMaintenance()
        {
        }
        public override void CreateAttributes()
        {
            // Replaces the default attributes with KeySelectComponentAttributes for this
            // component.
            m_attributes = new KeySelectComponentAttributes(this);
        }
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_InkObject(), Welredex.Data.Params.Constants.InkObject.name, Welredex.Data.Params.Constants.InkObject.nickname, "Sorted key values.", GH_ParamAccess.list);
            // Input 1 is the KeySelect with empty name, nickname and description; its NickName
            // later carries the chosen key. It is optional, so the component can solve without a
            // selection.
            pManager.AddParameter(GetNewInputParameter(possible_keynames), "", "", "", GH_ParamAccess.tree);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter(Welredex.Data.Params.Constants.Values.name, Welredex.Data.Params.Constants.Values.nickname,
                Welredex.Data.Params.Constants.Values.description, GH_ParamAccess.list);
            pManager.AddParameter(new Param_InkObject(), Welredex.Data.Params.Constants.InkObject.name, Welredex.Data.Params.Constants.InkObject.nickname, Welredex.Data.Params.Constants.InkObject.description, GH_ParamAccess.list);
        

        }

        protected override void BeforeSolveInstance()
        {
            possible_keynames = new List<string>();
            nonexistingkeys = new List<string>();
            non_sortable_keys = new List<string>();

            // Reads input 0's volatile data directly before SolveInstance runs, so the key list
            // reflects the data about to be solved.
            GH_Structure<GH_InkObject> tree = (GH_Structure<GH_InkObject>)Params.Input[0].VolatileData;
            if (!tree.IsEmpty)
            {
                // The intersection starts from the keys of the first object in the first branch
                // and is narrowed by every object in all branches; e.g. objects with keys {x, y,
                // z} and {y, z, w} leave {y, z}.
                List<string> lastkeynames = tree.get_DataList(0)[0].Value.MemberDict.Keys.ToList();

                foreach( GH_InkObject inkOb in tree.AllData(true))
                {
                    List<string> keynames = inkOb.Value.MemberDict.Keys.ToList();
                    List<string> intersectList = lastkeynames.Intersect(keynames).ToList();
                    lastkeynames = intersectList;
                }
                // return the result
                possible_keynames = lastkeynames;
                possible_keynames.Sort();
            }

            // With no incoming data the selector is updated with an empty list; otherwise it
            // receives the shared sorted keys.
            KeySelect key = Params.Input[1] as KeySelect;
            key.hideBullet = true;
            key.CreateAttributes();
            key.Update(possible_keynames);
        }


        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">
        /// The DA object is used to retrieve from inputs and store in outputs.
        /// </param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_InkObject> inkObs = new List<GH_InkObject>();
            DA.GetDataList(0, inkObs);
            List<double?> vals = new List<double?>();
            non_sortable_keys = new List<string>();

            string keyName = "";
            KeySelect ks = Params.Input[1] as KeySelect;
            // The selected key comes from the parameter's NickName; if input 1 is not a KeySelect
            // the key stays the empty string.
            if (ks != null) keyName = ks.NickName;

            for (int i=0; i<inkObs.Count; i++)
            {
                double? val = null;
                double t;
                IGH_Goo goo;
                // Primary conversion accepts only direct numeric conversions, so text such as "12"
                // may not count as a number here. A record without the key is not sortable either.
                if (inkObs[i].Value.MemberDict.TryGetValue(keyName, out goo) && GH_Convert.ToDouble(goo, out t, GH_Conversion.Primary))
                    val = t;
                else
                {
                    // Only the one selected key is tested, so this list ends with at most that
                    // single name however many objects fail.
                    if (!non_sortable_keys.Contains(keyName))
                        non_sortable_keys.Add(keyName);
                }

                vals.Add(val);
            }
            // Any unsortable object stops the whole solve and neither output is set, so null
            // entries never reach SortList from here.
            if (non_sortable_keys.Count > 0)
            {
                string ns_keys = string.Join(", ", non_sortable_keys.ToArray());
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The values for one or more inkObjects are not numerical for key \"" + ns_keys + "\".");
                return;
            }
            else
            {
                SortList(DA, vals.ToArray(), inkObs);
            }


        }

        protected override void AfterSolveInstance()
        {
            // If anything is wired into the key selector, a solution is scheduled 10 ms later
            // whose callback disconnects all of that input's sources, so the key is chosen only
            // through the selector itself.
            if (Params.Input[1].SourceCount > 0)
                OnPingDocument().ScheduleSolution(10, ScheduleCallback);
        }
        private void ScheduleCallback(GH_Document doc)
        {
            Params.Input[1].RemoveAllSources();
        }

        /// <summary>
        /// Sorts a copy of vals, so the caller's array keeps its order. Array.Sort with two arrays
        /// moves each object exactly as it moves its key; e.g. values {25, 1, 10} with objects {L,
        /// XS, M} become {1, 10, 25} and {XS, M, L}. The sort is not stable, so objects with equal
        /// values may come out in either relative order.
        /// </summary>
        protected void SortList(IGH_DataAccess DA, double?[] vals, List<GH_InkObject> iObs)
        {
            if (vals.Length != iObs.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Key and Value lists have different lengths, synchronous sorting is impossible");
                return;
            }

            // make a copy of the unsorted vals
            double?[] sortedValsArray = new double?[vals.Length];
            Array.Copy(vals, sortedValsArray, vals.Length);

            // create a corresponding array of the inkObjects
            GH_InkObject[] sortedInkObs =  iObs.ToArray();

            // do the sorting - synchronously using the vals array to figure out the ordering of the inkObjects
            Array.Sort(sortedValsArray, sortedInkObs);

            // return the sorted array to the out parameter
            DA.SetDataList(0, sortedValsArray);
            // Output 0 receives the sorted numbers and output 1 the objects in the same order,
            // index for index.
            DA.SetDataList(1, sortedInkObs);
        }

        protected override string HtmlHelp_Source() {
            // Uses HelpDescription instead of Description, so the help page includes the extended
            // sorting explanation.
            return new Welredex_HtmlFormatter(this, Name, HelpDescription,
                GenerateParameterHelp(), Constants.website).HtmlFormat();
        }
    }

}
