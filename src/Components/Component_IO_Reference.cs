/*
 * Turns referenced Rhino geometry into inkObjects using the user text and group membership stored
 * on each Rhino object. Each ungrouped object becomes one inkObject. Grouped objects are collected
 * per group index, and each group is merged into a single inkObject. The output lists the merged
 * groups first and the ungrouped objects after them. Attributes come either from a wrapped Rhino
 * object or from looking up the geometry's reference ID in the active Rhino document.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;


using GH_IO;
using GH_IO.Serialization;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;

using System.Drawing;
using System.Collections.Specialized;
using Welredex.Data.Utilities;

namespace Welredex.Data.Components
{
    public class Component_IO_Reference : GH_Component
    {
        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
        }

        protected override Bitmap Icon => Properties.Resources.data_reference;
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        public override Guid ComponentGuid => new Guid("f9f9ec3f-2e79-45cf-8c9c-59449ebcd2b7");

        public Component_IO_Reference() : base("\t\t\t\t\tReference", "Reference", "Reference geometries from the Rhino document and cast them as an inkObject based on their Rhino attributes.", Constants.uiCategory, Constants.uiSubcategory) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Reference", "ref", "Select and reference geometries from the Rhino document and cast them as an inkObject based on their Rhino attributes.", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Params.Param_InkObject(), Welredex.Data.Params.Constants.InkObject.name, Welredex.Data.Params.Constants.InkObject.nickname, Welredex.Data.Params.Constants.InkObject.description, GH_ParamAccess.list);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<IGH_GeometricGoo> list_referenceObj = new List<IGH_GeometricGoo>();

            DA.GetDataList(0, list_referenceObj);

            // Reference IDs are looked up in whichever Rhino document is active when the solution
            // runs.
            RhinoDoc doc = RhinoDoc.ActiveDoc;

            List<GH_InkObject> list_inkobj = new List<GH_InkObject>();

            // Keyed by Rhino group index; each list holds one InkObject per member object and is
            // merged after the loop.
            Dictionary<int, List<InkObject>> properties = new Dictionary<int, List<InkObject>>();
            List<GH_InkObject> noGroup_properties = new List<GH_InkObject>();


            for (int i = 0; i < list_referenceObj.Count; i++)
            {
                IGH_GeometricGoo goo = list_referenceObj[i];
                // A wrapped item carries either the attributes themselves or a Rhino object whose
                // attributes are read.
                GH_ObjectWrapper obj_wrapper = goo as GH_ObjectWrapper;

                ObjectAttributes attributes = null;
                if (obj_wrapper != null)
                {
                    attributes = obj_wrapper.Value as ObjectAttributes;

                    if (attributes == null)
                    {
                        RhinoObject obj = obj_wrapper.Value as RhinoObject;

                        attributes = obj.Attributes;
                    }
                }
                else
                {
                    if (goo == null)
                    {
                        // A null item is skipped; the others are still read.
                        continue;
                    }
                    Guid obj_Id = goo.ReferenceID;

                    // An ID with no matching object in the document gives null attributes, and the
                    // item is skipped without a message.
                    attributes = doc.Objects.Find(obj_Id)?.Attributes;
                }

                if (attributes != null)
                {
                    NameValueCollection values = attributes.GetUserStrings();

                    // An object with a null or empty group list takes the ungrouped path below and
                    // becomes its own inkObject straight away.
                    int[] indexArray = attributes.GetGroupList();


                    Dictionary<string, IGH_Goo> props;

                    if (indexArray == null || indexArray.Length == 0)
                    {
                        Import.readFromRhinoObject(values, list_referenceObj[i], out props, true);
                        noGroup_properties.Add(new GH_InkObject(new InkObject(props, "Rhino Reference")));
                    }
                    else if(indexArray != null && indexArray.Length>= 1)
                    {


                        // An object in several groups is added to every one of them; for example,
                        // an object in groups 2 and 5 contributes its properties to both merged
                        // inkObjects.
                        if (indexArray.Length > 1)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "A Rhino Object that belongs to multiple RhinoGroups was found. This might lead to unexpected assembly of properties in the generation of inkObjects.");
                        }

                        // Properties are read once and the same dictionary is passed to the entry
                        // built for each group below.
                        Import.readFromRhinoObject(values, list_referenceObj[i], out props, false);

                        // add to dictionary of all groups with list id
                        for (int j = 0; j < indexArray.Length; j++)
                        {
                            if (!properties.ContainsKey(indexArray[j]))
                            {
                                properties.Add(indexArray[j], new List<InkObject>());
                            }
                            properties[indexArray[j]].Add(new InkObject(props, "Rhino Reference"));
                        }
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Something went wrong.");
                    }
                }
            }

            // Merged groups are output in the dictionary's enumeration order, and each group's
            // members are combined by Utils.mergeMultipleInkObjects into one inkObject.
            foreach (KeyValuePair<int, List<InkObject>> entry in properties)
            {
                list_inkobj.Add(new GH_InkObject(Utilities.Utils.mergeMultipleInkObjects(this, entry.Value)));
            }

            // Ungrouped objects are appended after all merged groups.
            list_inkobj.AddRange(noGroup_properties);

            DA.SetDataList(0, list_inkobj);

        }

        public override bool Write(GH_IWriter writer)
        {
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            return base.Read(reader);
        }

        protected override string HtmlHelp_Source()
        {
            return new GUI.Welredex_HtmlFormatter(this, Name, Description, GenerateParameterHelp(), Constants.website).HtmlFormat();
        }
    }
}
