/*
 * Splits InkObjects into one output per key found across all input objects. BeforeSolveInstance
 * collects the union of member names from every non-null item, sorts it into possible_keynames,
 * and resizes and renames the outputs to match. SolveInstance runs once, since the only input uses
 * tree access. It fills output i with the values of key possible_keynames[i] in a tree that
 * mirrors the input paths. An object missing a key contributes a null at that position and raises
 * the mixed-structure warning.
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
using Grasshopper.Kernel.Attributes;
using Welredex.Data.GUI;
using Newtonsoft.Json.Linq;

namespace Welredex.Data.Components
{
	public class Component_Base_Deconstruct : GH_Component , IGH_VariableParameterComponent, IDisposable
	{
		//Stash attributes between BeforeSolveInstance and SolveInstance
		public List<string> possible_keynames = new List<string>();
		/// <summary>
		/// Set in SolveInstance when some object lacks a key found on another object; reset before
		/// each solution.
		/// </summary>
		public bool differentStructuresUsed = false;

		public Component_Base_Deconstruct()
			: base("Deconstruct inkObject",
				  "Deconstruct",
				  "Deconstruct an " + Welredex.Data.Params.Constants.InkObject.name + " by its named keys.",
				  Constants.uiCategory, 
				  Constants.uiSubcategory)
		{
		}

		public override GH_Exposure Exposure => GH_Exposure.primary;

		protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
		{
			pManager.AddParameter(new Welredex.Data.Params.Param_InkObject(),
				Welredex.Data.Params.Constants.InkObject.name, Welredex.Data.Params.Constants.InkObject.nickname, Welredex.Data.Params.Constants.InkObject.description, GH_ParamAccess.tree);
		}

		protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
		{
		}

		/// <summary>
		/// Last minute changes to the component. 
		/// E.g.: the output parameters get adapted depending on the amount of keys.
		/// </summary>
		protected override void BeforeSolveInstance()
		{
			differentStructuresUsed = false;

			//Stash data in variables since SolveInstance only sees the original parameter values
			possible_keynames = new List<string>();
			GH_Structure<GH_InkObject> tree = (GH_Structure<GH_InkObject>)Params.Input[0].VolatileData;
			foreach (GH_InkObject goo in tree.AllData(true))
			{
				var memberNames = goo.Value.MemberDict.Keys;

				foreach (string name in memberNames)
				{
					if (!possible_keynames.Contains(name))
						possible_keynames.Add(name);
				}

			}
			// Sorting fixes the output order independently of which object lists a key first: keys
			// seen as "z" then "a" give outputs "a", "z".
			possible_keynames.Sort();

			// Outputs are resized here, before SolveInstance, because DA.SetDataTree addresses
			// them by index and they must already exist.
			AutoCreateOutputs(true);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			//Get input data
			GH_Structure<GH_InkObject> trees;
			DA.GetDataTree(0, out trees);

			//Sort out outputs
			foreach(string name in possible_keynames)
			{
				// Create a structure based on branches
				GH_Structure<IGH_Goo> datalist = new GH_Structure<IGH_Goo>();

				// Iterate through branches of input data
				for (int i = 0; i < trees.PathCount; i++)
				{
					// Path
					GH_Path path = trees.Paths[i];
					// Every input path is created even when its branch is empty, so each output
					// keeps the input's branch layout.
					datalist.EnsurePath(path);

					// Data
					List<GH_InkObject> branch = trees.Branches[i];
					for (int j = 0; j < branch.Count; j++)
					{
						// A null item, skipped when the keys were gathered, gives a null on every
						// output.
						if (branch[j] == null)
							datalist.get_DataList(path).Add(null);
						else if (branch[j].Value.MemberDict.ContainsKey(name))
							datalist.get_DataList(path).Add(branch[j].Value.MemberDict[name]);
						else
						{
							// Example: inputs {a:1, b:2} and {a:3} give output a = [1, 3] and
							// output b = [2, null], plus the warning below.
							differentStructuresUsed = true;
							datalist.get_DataList(path).Add(null);
						}
					}
				}

				// Write data
				int outputIndex = possible_keynames.IndexOf(name);

				// The outputs were named from the same sorted list, so a key's position in it is
				// also its output index.
				DA.SetDataTree(outputIndex, datalist);
			}

			// Send additional message based on use structures
			if (differentStructuresUsed)
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
					Welredex.Data.Params.Constants.InkObject.name + "s of different structures were used as an input. \n" +
					"As a result, some keys will output a null value as \n" +
					"this key is not present in the initial " + Welredex.Data.Params.Constants.InkObject.name + ". \n" +
					"Use the 'Group by Structure' component to get rid of this \n" +
					"warning and to properly separate " + Welredex.Data.Params.Constants.InkObject.name + "s with different structures."
					);

		}

		protected override void AfterSolveInstance()
		{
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
			return new Param_GenericObject();
		}

		public bool DestroyParameter(GH_ParameterSide side, int index)
		{
			return true;
		}

		public void VariableParameterMaintenance()
		{
			var keynames = possible_keynames;

			if (keynames == null)
				return;

			for (int i = 0; i < Params.Output.Count; i++)
			{
				// Outputs beyond the key count are left unrenamed; AutoCreateOutputs removes them
				// before it calls this method.
				if (i > keynames.Count - 1)
					return;
				string keyname = keynames[i];

				Params.Output[i].Name = keyname;
				Params.Output[i].NickName = keyname;
				Params.Output[i].Description = $"Value from key \"{keyname}\"";
				Params.Output[i].MutableNickName = false;
				// Tree access lets SetDataTree pass the branch layout through unchanged.
				Params.Output[i].Access = GH_ParamAccess.tree;
			}
		}

		/// <summary>
		/// Adds or removes trailing outputs until their count equals the number of keys, then
		/// notifies the parameter server and renames them. With no keys it returns before any
		/// change, so the outputs from the last non-empty input stay in place. The recompute
		/// argument is not read.
		/// </summary>
		private void AutoCreateOutputs(bool recompute)
		{
			//Check Data
			var count = possible_keynames.Count;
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
		#endregion

		protected override System.Drawing.Bitmap Icon => Properties.Resources.data_decompose;

		public override Guid ComponentGuid => new Guid("1e01d500-f878-45fb-1647-951b7f6851c1");

		public void Dispose()
		{
			this.ClearData();
			foreach (var item in this.Params)
				item.ClearData();
		}

		public override void ClearData()
		{
			base.ClearData();

			// Emptying the key list means VariableParameterMaintenance has nothing to rename until
			// the next BeforeSolveInstance gathers keys again.
			this.possible_keynames = new List<string>();

			foreach (var param in this.Params)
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
