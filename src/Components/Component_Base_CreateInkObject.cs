/*
 * Builds one InkObject per solve iteration from a user-extendable set of item inputs, where each
 * input's nickname becomes a key and the value it receives becomes that key's member.
 * BeforeSolveInstance runs once per solution: it resets the shared state, forces every input to
 * optional item access, clears m_valid when a key name is invalid or repeated, and flags inputs
 * that carry geometry. SolveInstance then assembles the members through UpdateData and records
 * keys that received nothing in no_data_received. AfterSolveInstance reports those keys in one
 * warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Expressions;
using Welredex.Data.Params;
using Welredex.Data.Utilities;
using Welredex.Data.GUI;

namespace Welredex.Data.Components
{
	public class Component_Base_CreateInkObject : GH_Component, IGH_VariableParameterComponent
	{
		/// <summary>
		/// Cleared by BeforeSolveInstance when any key name is invalid or repeated; SolveInstance
		/// then writes no output for the whole solution.
		/// </summary>
		private bool m_valid;

		/// <summary>
		/// Rebuilt on every read from the current inputs, in input order; used for the repeated-key
		/// check.
		/// </summary>
		private List<string> AllInputNames
		{
			get
			{
				List<string> names = new List<string>();
				for (int i = 0; i < Params.Input.Count; i++)
					names.Add(Params.Input[i].NickName);
				return names;
			}
		}

		protected override System.Drawing.Bitmap Icon => Properties.Resources.data_object;
		public override GH_Exposure Exposure => GH_Exposure.primary;
		public override Guid ComponentGuid => new Guid("c3c3da40-4664-41ed-8fcd-90ca23d6fb31");

		/// <summary>
		/// Keys that got no data in any iteration of the current solution, each listed once, then
		/// reported together after solving.
		/// </summary>
		private List<string> no_data_received = new List<string>();

		public Component_Base_CreateInkObject()
			: base("Construct " + Welredex.Data.Params.Constants.InkObject.name,
				  Welredex.Data.Params.Constants.InkObject.nickname,
				  "Construct an inkObject based on key names and corresponding key values.",
				  Constants.uiCategory,
				  Constants.uiSubcategory)
		{
			Params.ParameterChanged += OnParameterChanged;
		}

		protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
		{
			pManager.AddParameter(new KeyInput("geometry"));
			pManager.AddParameter(new KeyInput("key_1"));
		}

		protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
		{
			pManager.AddParameter(new Welredex.Data.Params.Param_InkObject(),
				Welredex.Data.Params.Constants.InkObject.name, Welredex.Data.Params.Constants.InkObject.nickname, Welredex.Data.Params.Constants.InkObject.description, GH_ParamAccess.item);
		}

		protected override void BeforeSolveInstance()
		{
			m_valid = true;
			// Reset before every solution so the warning only lists keys from the current run.
			no_data_received = new List<string>();
			VariableParameterMaintenance();

			// Check key names
			for (int i = 0; i < Params.Input.Count; i++)
			{
				// The nickname is converted before it is checked, so the error message shows the
				// converted name rather than the typed one.
				string name = GH_Convert.ToVariableName(Params.Input[i].NickName);
				if (!GH_ExpressionParser.IsValidVariableName(name))
				{
					AddRuntimeMessage(GH_RuntimeMessageLevel.Error, string.Format(Messages.invalid_key_name, name));
					m_valid = false;
				}
			}

			// Compares the raw nicknames by plain string equality: inputs geometry, key_1, key_1
			// give 2 distinct names against 3 inputs and raise the error.
			if (AllInputNames.Distinct().Count() != AllInputNames.Count)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Messages.keynames__cannot_be_repeated);
				m_valid = false;
			}
			else
			{
				// Flag the inputs that carry geometry
				for (int i = 0; i < Params.Input.Count; i++)
				{
					// An input is flagged when at least one non-null item in any of its branches
					// is geometric goo; flags are only refreshed when all key names are unique.
					bool hasGeometry = false;
					KeyInput param = Params.Input[i] as KeyInput;
					GH_Structure<IGH_Goo> tree = (GH_Structure<IGH_Goo>)Params.Input[i].VolatileData;
					foreach (IGH_Goo goo in tree.AllData(true))
					{
						if (goo != null && typeof(IGH_GeometricGoo).IsAssignableFrom(goo.GetType()))
							hasGeometry = true;
					}
					param.HasGeometry = hasGeometry;
				}
			}
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			if (m_valid)
			{
				InkObject inkObj = null;
				UpdateData(DA, ref inkObj);
				GH_InkObject goo = new GH_InkObject(inkObj);
				DA.SetData(0, goo);
			}
		}

		protected override void AfterSolveInstance()
		{
			base.AfterSolveInstance();

			if (no_data_received.Count > 0)
			{
				string keys = string.Join(", ", no_data_received.ToArray());
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, string.Format(Messages.add__no_values_received, keys));
			}

			UpdateCheck.checkForUpdates(this);
		}

		/// <summary>
		/// Reads one item per input, in input order, into a key-to-value map. An input with no
		/// value still gets its key, mapped to an empty GH_ObjectWrapper, so every object carries
		/// the full key set. Only geometric values get entries in the bakability and visibility
		/// maps, taken from that input's Bakable and Visible settings.
		/// </summary>
		private void UpdateData(IGH_DataAccess DA, ref InkObject obj)
		{
			Dictionary<string, IGH_Goo> members = new Dictionary<string, IGH_Goo>();
			Dictionary<string, bool> bakability = new Dictionary<string, bool>();
			Dictionary<string, bool> visibility = new Dictionary<string, bool>();

			for (int i = 0; i < Params.Input.Count; i++)
			{
				string keyname = Params.Input[i].NickName;
				IGH_Goo value = null;
				if (!DA.GetData(i, ref value))
				{
					// UpdateData runs once per iteration; without this check a key missing in
					// three iterations would be listed three times.
					if (!no_data_received.Contains(keyname))
						no_data_received.Add(keyname);
				}

				if (value != null)
				{
					bool isGeometry = typeof(IGH_GeometricGoo).IsAssignableFrom(value.GetType());
					// Add throws on a repeated key; the uniqueness check in BeforeSolveInstance
					// clears m_valid, so SolveInstance never reaches this with repeated nicknames.
					members.Add(keyname, value);
					if (isGeometry)
					{
						KeyInput param = Params.Input[i] as KeyInput;
						bakability.Add(keyname, param.Settings["Bakable"]);
						visibility.Add(keyname, param.Settings["Visible"]);
					}
				}
				else
				{
					members.Add(keyname, new GH_ObjectWrapper());
				}
			}

			obj = new InkObject(members, "Grasshopper");
			obj.Bakability = bakability;
			obj.Visibility = visibility;
		}

		public override string NickName
		{
			get { return base.NickName; }
			set
			{
				base.NickName = value;
				// Setting the nickname also expires the solution and starts a recompute.
				ExpireSolution(true);
			}
		}

		protected virtual void OnParameterChanged(object sender, GH_ParamServerEventArgs e)
		{
		}

		#region variable parameter handling
		public bool CanInsertParameter(GH_ParameterSide side, int index)
		{
			return side == GH_ParameterSide.Input;
		}

		public bool CanRemoveParameter(GH_ParameterSide side, int index)
		{
			// At least one input always has to remain.
			return side == GH_ParameterSide.Input && Params.Input.Count > 1;
		}

		public IGH_Param CreateParameter(GH_ParameterSide side, int index)
		{
			int count = Params.Input.Count;
			// The name follows the current input count: with geometry and key_1 present, a new
			// input is named key_2 whatever the index.
			return new KeyInput("key_" + count.ToString());
		}

		public bool DestroyParameter(GH_ParameterSide side, int index)
		{
			return true;
		}

		public void VariableParameterMaintenance()
		{
			for (int i = 0; i < Params.Input.Count; i++)
			{
				IGH_Param param = Params.Input[i];
				// Optional lets the component solve while some inputs are empty; item access gives
				// each iteration one value per key, which matches DA.GetData in UpdateData.
				param.Optional = true;
				param.Access = GH_ParamAccess.item;
			}
		}
		#endregion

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
			Welredex_HtmlFormatter html_formatter = new Welredex_HtmlFormatter(this, this.Name, this.Description, null, Constants.website);

			return html_formatter.HtmlFormat();
		}
	}
}
