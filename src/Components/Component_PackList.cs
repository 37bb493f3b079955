/*
 * Packs every item arriving on the single list-access input into one GH_InkList and outputs it as
 * a single item, so a whole list travels downstream as one value. Each solve sets exactly one
 * packed item on the output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Welredex.Data.Params;
using Welredex.Data.GUI;
using static Welredex.Data.Constants;

namespace Welredex.Data.Components
{
	public class Component_PackList : GH_Component
	{
		protected override System.Drawing.Bitmap Icon => Welredex.Data.Properties.Resources.data_packlist;

		public override GH_Exposure Exposure => GH_Exposure.secondary;

		public override Guid ComponentGuid => new Guid("fde4bee6-cc87-4594-b0e6-b2f782422abd");

		public Component_PackList() : 
			base("\tPack " + Welredex.Data.Params.Constants.InkList.name, "Pack " + Welredex.Data.Params.Constants.InkList.name,
				"---------", Constants.uiCategory, Constants.uiSubcategory)
		{
		}

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddGenericParameter("List", "List", "...", GH_ParamAccess.list);
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddGenericParameter(Welredex.Data.Params.Constants.InkList.name, Welredex.Data.Params.Constants.InkList.nickname, Welredex.Data.Params.Constants.InkList.description, GH_ParamAccess.item);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			var items = new List<IGH_Goo>();
			// The return value of GetDataList is not checked, so when nothing is fetched the
			// component still outputs a GH_InkList built from an empty list.
			DA.GetDataList(0, items);
			DA.SetData(0, new GH_InkList(items));
		}

		protected override string HtmlHelp_Source()
		{
			// The help page comes from the plugin's own formatter, fed the generated parameter
			// help and the website value from the statically imported Constants.
			return new Welredex_HtmlFormatter(this, Name, Description, GenerateParameterHelp(), website).HtmlFormat();
		}
	}
}
