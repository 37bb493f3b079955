/*
 * Splits the items of an inkObject tree into separate lists, one output per group of items whose
 * InkObject values return the same GetOrderIndependentHashCode. BeforeSolveInstance does the
 * grouping into sorted, makes one name "Group (n)" per group, and resizes and renames the outputs.
 * SolveInstance runs once, since the input uses tree access. It writes each group, in the order
 * sorted enumerates them, to the output of the same position. Branch paths are not kept, because
 * items from all branches are pooled before grouping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.GUI;
using Grasshopper.GUI.HTML;
using Grasshopper;
using Rhino;
using Rhino.Geometry;
using System.Drawing;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Welredex.Data.GUI;

namespace Welredex.Data.Components
{
	public class Component_Operations_GroupByStructure : GH_Component , IGH_VariableParameterComponent, IDisposable
	{
		/// <summary>
		/// One output name per group, numbered from 1; rebuilt in each BeforeSolveInstance.
		/// </summary>
		private List<string> stored_columnNames = new List<string>();
		public GH_Structure<GH_InkObject> unsorted = new GH_Structure<GH_InkObject>();
		/// <summary>
		/// Maps a hash value to the items that produced it, kept in the order they were enumerated
		/// from the input.
		/// </summary>
		public Dictionary<int, List<GH_InkObject>> sorted = new Dictionary<int, List<GH_InkObject>>();


		public Component_Operations_GroupByStructure()
			: base("Group by structure",
				  "Group by structure",
				  "This component groups a list of inkObjects by the way they are structured. inkObjects with the same keynames will be sorted out.", 
				  Constants.uiCategory, 
				  Constants.uiSubcategory)
		{

		}

		public override GH_Exposure Exposure => GH_Exposure.tertiary;

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddParameter(new Welredex.Data.Params.Param_InkObject(),
				Welredex.Data.Params.Constants.InkObject.name, Welredex.Data.Params.Constants.InkObject.nickname, Welredex.Data.Params.Constants.InkObject.description, GH_ParamAccess.tree);
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
		}

		protected override void BeforeSolveInstance()
		{
			// Read before solving so the right number of outputs exists when SolveInstance writes
			// to them.
			unsorted = (GH_Structure<GH_InkObject>)Params.Input[0].VolatileData;

			sorted = new Dictionary<int, List<GH_InkObject>>();

			// Group items by their structure
			foreach (GH_InkObject item in unsorted)
			{
				// Example: five items giving two distinct hash values make sorted.Count 2 and
				// outputs Group (1) and Group (2).
				int index = item.Value.GetOrderIndependentHashCode();
				if (!sorted.ContainsKey(index))
					sorted.Add(index, new List<GH_InkObject>());

				sorted[index].Add(item);
			}

			// Set columnNames
			stored_columnNames = new List<string>();
			for (int i=0; i<sorted.Count; i++)
				stored_columnNames.Add($"Group ({i + 1})");

			// Create outputs
			AutoCreateOutputs(true);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			// Writes only when each group has a matching output name; otherwise nothing is set.
			if(sorted.Count == stored_columnNames.Count)
			{
				// Set Data Lists
				int i = 0;
				foreach (var entry in sorted)
				{
					// Outputs are addressed by name, so the i-th group enumerated from sorted goes
					// to "Group (i+1)".
					DA.SetDataList(stored_columnNames[i], entry.Value);
					i++;
				}
			} 
		}

		#region variable parameter handling
		public bool CanInsertParameter(GH_ParameterSide side, int index)
		{
			return false;
		}

		public bool CanRemoveParameter(GH_ParameterSide side, int index)
		{
			return false;
		}

		public IGH_Param CreateParameter(GH_ParameterSide side, int index)
		{
			return new Welredex.Data.Params.Param_InkObject();
		}

		public bool DestroyParameter(GH_ParameterSide side, int index)
		{
			return true;
		}

		private void AutoCreateOutputs(bool recompute)
		{
			// Check Data
			var count = stored_columnNames.Count;
			// With an empty input there are no groups, and the outputs from the previous run are
			// left as they were.
			if (count == 0)
				return;


			// Auto-Create Outputs
			if (Params.Output.Count < count)
			{

				while (Params.Output.Count < count)
				{
					var param = this.CreateParameter(GH_ParameterSide.Output, Params.Output.Count);
					Params.RegisterOutputParam(param);
				}
			}
			else if (Params.Output.Count > count)
			{

				while (Params.Output.Count > count)
				{
					Params.UnregisterOutputParameter(Params.Output[Params.Output.Count - 1]);
				}
			}

			Params.OnParametersChanged();
			VariableParameterMaintenance();
		}

		public void VariableParameterMaintenance()
		{
			var keynames = stored_columnNames;

			if (keynames == null)
				return;

			for (int i = 0; i < Params.Output.Count; i++)
			{
				if (i > keynames.Count - 1)
					return;

				Params.Output[i].Name = stored_columnNames[i];
				Params.Output[i].NickName = stored_columnNames[i];
				Params.Output[i].Description = stored_columnNames[i];
				Params.Output[i].MutableNickName = false;
				// List access matches DA.SetDataList in SolveInstance.
				Params.Output[i].Access = GH_ParamAccess.list;
			}
		}
		#endregion

		protected override System.Drawing.Bitmap Icon => Properties.Resources.data_group; 

		public override Guid ComponentGuid => new Guid("efe8960c-2a4f-47ed-9105-0562aa076974");

		public void Dispose()
		{
			this.ClearData();
			foreach (var item in this.Params)
				item.ClearData();
		}

		public override void ClearData()
		{
			base.ClearData();

			if (this.stored_columnNames != null)
				stored_columnNames = new List<string>();

			if (this.Params == null)
				return;

			foreach (IGH_Param param in this.Params)
			{
				if (param != null)
					param.ClearData();
			}
		}

		protected override string HtmlHelp_Source()
		{
			Welredex_HtmlFormatter html_formatter = new Welredex_HtmlFormatter(this, this.Name, this.Description, null, Constants.website);

			return html_formatter.HtmlFormat();
		}
	}
}
