/*
 * Defines a persistent Grasshopper parameter holding GH_InkObject values that can be previewed in
 * the viewport and baked into a Rhino document. Preview and bake run through Grasshopper helpers
 * that act on the parameter's stored data, and the clipping box is recomputed from that data on
 * each read. Users cannot set values through the right-click prompts, and saving and loading add
 * nothing to the base behaviour.
 */
using System;
using System.Collections.Generic;
using System.Drawing;     // Doesn't require System.Windows.Forms, because no Menu's are being overruled.
using Grasshopper.Kernel; // All the necessary Grasshopper framework.

namespace Welredex.Data.Params
{
	public class Param_InkObject : GH_PersistentParam<GH_InkObject>, IGH_PreviewObject, IGH_BakeAwareObject
	{
		/// <summary>
		/// Backs the Hidden property and starts as false, so a new parameter is previewed. Because
		/// the field is public, it can also be set directly.
		/// </summary>
		public bool m_hidden;
		public Param_InkObject() : base(new GH_InstanceDescription(Constants.InkObject.name, Constants.InkObject.nickname, Constants.InkObject.description, "Params", "Primitive"))
		{
			m_hidden = false;
		}

		public override Guid ComponentGuid => new Guid("5cf7700b-725b-4d18-82a6-f95c03e304b1");

		protected override Bitmap Icon => Properties.Resources.data_object_param;

		public override GH_Exposure Exposure => GH_Exposure.quarternary;

		public bool Hidden
		{
			get { return m_hidden; }
			set { m_hidden = value; }
		}

		public bool IsPreviewCapable => true;


		public Rhino.Geometry.BoundingBox ClippingBox
		{
			get { return this.Preview_ComputeClippingBox(); }
		}

		public bool IsBakeCapable => true;

		/// <summary>
		/// Gets the help information for this parameter.
		/// </summary>
		protected override string HtmlHelp_Source()
		{
			var formatter = new Grasshopper.GUI.HTML.GH_HtmlFormatter(this);
			formatter.Title = Constants.InkObject.name + " parameter";
			formatter.Description = Constants.InkObject.description;
			formatter.ContactURI = "https://plugin-vendor.example";

			return formatter.HtmlFormat();
		}

		/// <summary>
		/// Both prompts return cancel, so the set-one and set-multiple menu actions never store
		/// anything and values have to come from elsewhere.
		/// </summary>
		protected override GH_GetterResult Prompt_Plural(ref List<GH_InkObject> values)
		{
			return GH_GetterResult.cancel;
		}

		protected override GH_GetterResult Prompt_Singular(ref GH_InkObject value)
		{
			return GH_GetterResult.cancel;
		}

		public override bool Read(GH_IO.Serialization.GH_IReader reader)
		{
			return base.Read(reader);
		}

		public override bool Write(GH_IO.Serialization.GH_IWriter writer)
		{
			return base.Write(writer);
		}


		public void DrawViewportMeshes(IGH_PreviewArgs args)
		{
			this.Preview_DrawMeshes(args);
		}

		public void DrawViewportWires(IGH_PreviewArgs args)
		{
			this.Preview_DrawWires(args);
		}

		public void BakeGeometry(Rhino.RhinoDoc doc, List<Guid> obj_ids)
		{
			// Delegates to the attribute overload with null attributes.
			BakeGeometry(doc, null, obj_ids);
		}

		public void BakeGeometry(Rhino.RhinoDoc doc, Rhino.DocObjects.ObjectAttributes att, List<Guid> obj_ids)
		{
			// Baking runs against the Grasshopper document that owns this parameter. The ids of
			// the baked objects are appended to obj_ids, and earlier entries are kept.
			GH_BakeUtility bakeUtility = new GH_BakeUtility(this.OnPingDocument());
			bakeUtility.BakeObjects(m_data, att, doc);
			obj_ids.AddRange(bakeUtility.BakedIds);
		}
	}
}
