/*
 * Filters a list of InkObjects down to those whose value at a chosen key equals a given value.
 * BeforeSolveInstance gathers every key name found in the input objects and refreshes the
 * KeySelect input with them. The chosen key is read back from that input's nickname, and the data
 * connected to it is the value to match. SolveInstance keeps objects that have the key and for
 * which Utils.checkIfEqual returns true. It outputs an empty list when Export.checkIfComparable
 * rejects the value.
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
using Welredex.Data.Params;
using Welredex.Data.Utilities;
using Welredex.Data.GUI;
using Grasshopper.Kernel.Expressions;
using Newtonsoft.Json.Linq;

namespace Welredex.Data.Components
{
	public class Component_Operations_SelectByValue : GH_Component , IGH_VariableParameterComponent
	{
		protected override System.Drawing.Bitmap Icon => Properties.Resources.data_get_by_value;
		public override GH_Exposure Exposure => GH_Exposure.tertiary;
		public override Guid ComponentGuid => new Guid("1fac54e8-dd02-4626-bb99-5e6bd0cdd4f4");

		/// <summary>
		/// Key names found in the input, in first-seen order; rebuilt before each solution and
		/// offered in the KeySelect input.
		/// </summary>
		public List<string> possible_keynames = new List<string>();

		public Component_Operations_SelectByValue()
			: base("\tSelect By Value",
				  "Select By Value",
				  "Select inkObject from a list by key value.",
				  Constants.uiCategory,
				  Constants.uiSubcategory)
		{
		}

		public static KeySelect GetNewInputParameter(List<string> keynames)
		{
			//Create Key input parameter
			if (keynames.Count == 0) keynames.Add("");

			var param = new Welredex.Data.Params.KeySelect(keynames);
			param.allowInput = true;
			param.hideBullet = false;
			param.Optional = false;

			return param;
		}

		protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
		{
			pManager.AddParameter(new Welredex.Data.Params.Param_InkObject(),
				Welredex.Data.Params.Constants.InkObject.name, Welredex.Data.Params.Constants.InkObject.nickname, Welredex.Data.Params.Constants.InkObject.description, GH_ParamAccess.list);
			// Input 1 serves as both the key picker and the value to match.
			pManager.AddParameter(GetNewInputParameter(possible_keynames), "","","", GH_ParamAccess.item);
		}

		protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
		{
			pManager.AddParameter(new Welredex.Data.Params.Param_InkObject(),
				Welredex.Data.Params.Constants.InkObject.name, Welredex.Data.Params.Constants.InkObject.nickname, Welredex.Data.Params.Constants.InkObject.description, GH_ParamAccess.list);
		}

		protected override void BeforeSolveInstance()
		{
			VariableParameterMaintenance();
			// Check for existing keynames
			possible_keynames = new List<string>();
			// Although the input uses list access, the whole volatile tree is read here, so keys
			// come from every branch.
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
			// Keynames
			KeySelect param = Params.Input[1] as KeySelect;
			param.hideBullet = true;
			param.Optional = false;
			param.allowInput = true;

			param.CreateAttributes();
			param.Update(possible_keynames);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			// Main parser which will be cloned for every object in the list
			// to ensure multi-threaded evaluation
			GH_ExpressionParser parser = new GH_ExpressionParser();
			// The symbol queue is built once per iteration and passed with the parser to
			// checkIfEqual for every object in the list.
			parser.CacheSymbols("a = b");
			Queue<GH_ParserSymbol> cache = parser.CachedSymbols();

			// Get list of inkObjects
			List<GH_InkObject> inkObjs = new List<GH_InkObject>();
			DA.GetDataList(0, inkObjs);

			// keyname
			KeySelect param = Params.Input[1] as KeySelect;
			// The selected key comes from the parameter's nickname, not from its data.
			string keyname = param.NickName;

			// value
			IGH_Goo value = null;
			DA.GetData(1, ref value);

			var output = new List<GH_InkObject>();
			int count;
			// When the value is not comparable, output stays the empty list created above.
			if (Export.checkIfComparable(value, out count))
			{
				// Objects lacking the key are dropped before the comparison, so
				// MemberDict[keyname] is only read where it exists. Example: with key type and
				// value "A", objects {type:"A"}, {type:"B"} and {size:2} keep only the first, if
				// checkIfEqual reports "A" equal to "A".
				IEnumerable<GH_InkObject> objs = inkObjs.Where(o => o.Value.MemberDict.ContainsKey(keyname) && Welredex.Data.Utilities.Utils.checkIfEqual(parser, cache, o.Value.MemberDict[keyname], value) == true);
				output = objs.ToList();
			}

			DA.SetDataList(0, output);
		}

		#region additional functions
		public override bool Write(GH_IO.Serialization.GH_IWriter writer)
		{
			return base.Write(writer);
		}

		public override bool Read(GH_IO.Serialization.GH_IReader reader)
		{
			return base.Read(reader);
		}
		#endregion

		#region variable paramater handling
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
			var param = GetNewInputParameter(this.possible_keynames);
			return param;
		}

		public bool DestroyParameter(GH_ParameterSide side, int index)
		{
			return false;
		}

		public void VariableParameterMaintenance()
		{

		}
		#endregion

		protected override string HtmlHelp_Source()
		{
			Welredex_HtmlFormatter html_formatter = new Welredex_HtmlFormatter(this, this.Name, this.Description, this.GenerateParameterHelp(), Constants.website);

			return html_formatter.HtmlFormat();
		}
	}
}
