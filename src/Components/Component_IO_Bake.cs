/*
 * Bakes inkObjects into the active Rhino document. This happens either while the boolean input is
 * true or once per click of the component's button. The button handler sets a flag and expires the
 * solution. SolveInstance then bakes every item in the input tree through each object's
 * BakeGeometry and clears the flag, so one click bakes exactly once.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Attributes;
using Newtonsoft.Json;
using GH_IO;
using GH_IO.Serialization;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino;
using GH_Serialization = GH_IO.Serialization;

using Welredex.Data.Params;
using Welredex.Data.GUI;
using Welredex.Data.Properties;

namespace Welredex.Data.Components
{
    public class Component_IO_Bake : GH_Component
    {
        protected override Bitmap Icon
        {
            get { return Resources.data_bake; }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quarternary; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("3543359c-5b5a-430e-af05-0b7fafb92170"); }
        }
        public object GetRootNode { get; private set; }

        /// <summary>
        /// Set by the button and cleared by the next solve that sees it. It lets a click bake
        /// without touching the bake input.
        /// </summary>
        bool bakeButton = false;

        public Component_IO_Bake()
            : base("\t\t\t\tBake", "Bake", "Bake inkObjects to the Rhino document with their non-geometric properties as attributes.",
                Constants.uiCategory, Constants.uiSubcategory)
        {
        }

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_InkObject(), Welredex.Data.Params.Constants.InkObject.name, Welredex.Data.Params.Constants.InkObject.nickname, Welredex.Data.Params.Constants.InkObject.description, GH_ParamAccess.tree);
            // Defaults to false, so an unwired toggle never bakes by itself.
            pManager.AddBooleanParameter("bake", "bake", "Set to true to bake inkObjects to the Rhino document with their non-geometric properties as attributes.", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // get input
            GH_Structure<GH_InkObject> iTree = new GH_Structure<GH_InkObject>();
            // Tree access brings in every item regardless of branch structure.
            DA.GetDataTree(0, out iTree);

            bool bake = false;
            DA.GetData(1, ref bake);

            // bake objects
            if (bake || bakeButton)
            {
                // Cleared before baking, so a single click leads to exactly one bake.
                bakeButton = false;
                // Enumerating the structure visits each item across all branches.
                foreach (GH_InkObject inkObject in iTree)
                {
                    Guid docobject_guid = new Guid();
                    // Each object is baked with fresh default attributes; the returned document id
                    // is not used.
                    inkObject.BakeGeometry(RhinoDoc.ActiveDoc, new ObjectAttributes(), out docobject_guid);
                }
            }
        }

        // Overrides

        public static bool DataTypesAreValid2(IGH_Goo obj)
        {
            return true;
        }

        public override bool Write(GH_IWriter writer)
        {
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            return base.Read(reader);
        }

        public override void CreateAttributes()
        {
            // The button's mouse-down is routed to BakeAction.
            ButtonComponentAttributes customAttributes = new ButtonComponentAttributes(this);
            customAttributes.btnText = "Bake";
            customAttributes.mouseDownEvent += BakeAction;

            this.m_attributes = customAttributes;
        }

        private void BakeAction(object sender)
        {
            bakeButton = true;
            // Passing true schedules a new solution straight away, which then sees the flag set.
            ExpireSolution(true);
        }

        protected override string HtmlHelp_Source()
        {
            Welredex_HtmlFormatter formatter = new Welredex_HtmlFormatter(this, Name, Description, GenerateParameterHelp(), Constants.website);
            return formatter.HtmlFormat();
        }
    }
}
