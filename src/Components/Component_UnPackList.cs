/*
 * Takes one inkList item per solve and outputs its contents as a list. Each solve writes one list,
 * so an empty or non-inkList input yields an empty list instead of an error.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Welredex.Data.Components;
using Welredex.Data.GUI;
using Welredex.Data.Params;
using Welredex.Data.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Rhino;
using Ookii.Dialogs.WinForms;

namespace Welredex.Data.Components
{
    public class Component_UnPackList : GH_Component
    {

        protected override Bitmap Icon
        {
            get
            {
                return Properties.Resources.data_unpacklist;
            }
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("c4c24638-7790-45c2-8e0c-01ce14382cbe"); }
        }

        public Component_UnPackList()

          : base("Unpack " + Welredex.Data.Params.Constants.InkList.name, "Unpack " + Welredex.Data.Params.Constants.InkList.name, "--------------------------", Constants.uiCategory, Constants.uiSubcategory)
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // A generic parameter accepts any data; only items that come through GetData as a
            // GH_InkList give entries.
            pManager.AddGenericParameter(Welredex.Data.Params.Constants.InkList.name, Welredex.Data.Params.Constants.InkList.nickname, Welredex.Data.Params.Constants.InkList.description, GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // List access lets each solve write all entries of one inkList as a single list.
            pManager.AddGenericParameter("List", "List", "...", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Stays null when the item is null or not an inkList; the output list is then empty.
            GH_InkList ink_list = null;
            DA.GetData(0, ref ink_list);
            List<IGH_Goo> list = new List<IGH_Goo>();
            // The entries are added in the order GetList returns them.
            if (ink_list != null) list.AddRange(ink_list.GetList);
            DA.SetDataList(0, list);
        }

        protected override string HtmlHelp_Source()
        {
            return new Welredex_HtmlFormatter(this, Name, Description, GenerateParameterHelp(), Constants.website).HtmlFormat();
        }
    }
}
