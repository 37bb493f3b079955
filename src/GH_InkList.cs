/*
 * Wraps an InkList as Grasshopper geometric goo, so that a mixed list of data and geometry can
 * pass through parameters and be previewed, baked and saved. Bounds, preview and baking all go
 * through InkList.GetGeometryGroup_Visible, which collects only the geometric items, so
 * non-geometric items take no part in them. Transform, Morph and DuplicateGeometry each build a
 * new InkList and wrap it in a new goo, which leaves this one unchanged. Write and Read store the
 * items as a GH_Structure in the chunk named m_valuelist, and a nested proxy exposes the reference
 * ID for editing.
 */
using System.Linq;
using System;

using System.Collections.Generic;

// Grasshopper libraries
using Grasshopper;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Attributes;

// RhinoCommon libraries
using Rhino;
using Rhino.Geometry;
using Rhino.Display;
using Rhino.DocObjects;

namespace Welredex.Data
{
    // Class performs all (de)serialization tasks.
    public class GH_InkList : GH_GeometricGoo<InkList>, IGH_PreviewData, IGH_BakeAwareData, GH_IO.GH_ISerializable
    {


        /// <summary>
        /// Starts with an empty InkList, so Value is not null right after construction.
        /// </summary>
        public GH_InkList()
        {
            Value = new InkList();
        }



        public GH_InkList(InkList data)
        {
            if (data == null) { data = new InkList(); }
            Value = data;
        }

        public GH_InkList(List<Grasshopper.Kernel.Types.IGH_Goo> goos)
        {
            // A null list becomes an empty one. A non-null list is kept by InkList as it is, not
            // copied, so later changes the caller makes to it show up here.
            if (goos == null) { goos = new List<IGH_Goo>(); }
            Value = new InkList(goos);

        }

        /// <summary>
        /// Returns the wrapped list itself, so edits made through it change this goo's contents.
        /// </summary>
        public List<IGH_Goo> GetList
        {
            get { return Value.GetList; }
        }



        #region IGH_Goo stuff

        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// Returns Empty when there is no value. Otherwise it returns the box of the group that
        /// holds only the items that are geometric goo.
        /// </summary>
        public override BoundingBox Boundingbox {
            get {
                if (Value==null) return BoundingBox.Empty;

                var assembleGeoGroup = Value.GetGeometryGroup_Visible();

                if (assembleGeoGroup == null) return BoundingBox.Empty;

                return assembleGeoGroup.Boundingbox;
            }
        }

        public BoundingBox ClippingBox { get { return Boundingbox; } }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args) {

            var assembleGeoGroup = Value.GetGeometryGroup_Visible();
            assembleGeoGroup.DrawViewportMeshes(args);
        }
        public void DrawViewportWires(GH_PreviewWireArgs args) {
            var assembleGeoGroup = Value.GetGeometryGroup_Visible();
            assembleGeoGroup.DrawViewportWires(args);
        }


        #endregion IGH_Goo stuff


        public override bool IsValid
        {
            get
            {
                return true;
            }
        }
        public override string TypeName
        {
            get
            {
                return Welredex.Data.Params.Constants.InkList.name;
            }
        }
        public override string TypeDescription
        {
            get
            {
                return Welredex.Data.Params.Constants.InkList.description;
            }
        }



        public override BoundingBox GetBoundingBox(Transform xform)
        {
            return Value.GetGeometryGroup_Visible().GetBoundingBox(xform);
        }
        public override IGH_GeometricGoo Transform(Transform xform)
        {
            return new GH_InkList(Value.Transform(xform));
        }
        public override IGH_GeometricGoo Morph(SpaceMorph morph)
        {
            return new GH_InkList(Value.Morph(morph));
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new GH_InkList(Value.Duplicate());
        }


        #region IGH_BakeAwareElement implementation

        /// <summary>
        /// The passed attributes are handed to the geometry group.
        /// </summary>
        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            obj_guid = new Guid();
            var geoGroup = Value.GetGeometryGroup_Visible();
            // The whole geometric subset is baked through one GH_GeometryGroup call with the
            // caller's attributes, and non-geometric items are not baked.
            return geoGroup.BakeGeometry(doc, att, ref obj_guid);
        }
        #endregion



        #region GH_ISerializable implementation
        public override bool Write(GH_IWriter writer)
        {
            bool result = true;
            try {
            	string time_stamp = System.DateTime.Now.ToString();
                writer.SetString("my_test_name", time_stamp);
                
                var inkList_chunk = writer.CreateChunk("m_valuelist");
                // All items are appended in list order into one branch of a new tree, so
                // GH_Structure's own writer handles each item's goo type.
                Grasshopper.Kernel.Data.GH_Structure<IGH_Goo> tree = new Grasshopper.Kernel.Data.GH_Structure<IGH_Goo>();
                for (int i=0;i<GetList.Count;i++) tree.Append(GetList[i]);
                bool success = tree.Write(inkList_chunk);
                if (success==false) result = false;
                
            }
            catch(System.Exception) {
                // Any exception yields false instead of propagating to the caller.
                result = false;
            }
            return result;
        }

        public override bool Read(GH_IReader reader)
        {
            bool result = true;
            try {
            	List<IGH_Goo> goo_list = new List<IGH_Goo>();
                var inkList_chunk = reader.FindChunk("m_valuelist");
            
                Grasshopper.Kernel.Data.GH_Structure<IGH_Goo> tree = new Grasshopper.Kernel.Data.GH_Structure<IGH_Goo>();
                // Items are gathered from every branch in path order, so a tree with several
                // branches is flattened into a single list.
                if (tree.Read(inkList_chunk)) {
                
            		for (int r=0;r<tree.PathCount;r++) {
                     	List<IGH_Goo> branchList = tree.Branches[r];
                   	 	for (int n=0; n<branchList.Count;n++) {
                        	// Null entries are dropped, so a list that held nulls comes back
                        	// shorter.
                        	if (branchList[n]!=null) {
                        		goo_list.Add(branchList[n]);
                        	}
                    	}
                 	}
                 	
                }
                else result = false;
                // Value is replaced even when the tree read fails, which leaves an empty list in
                // that case.
                Value = new InkList(goo_list);
                
            }
            catch(System.Exception) {
                result = false;
            }
            finally {
            }
            return result;
        }
        #endregion
        
        
        /// <summary>
        /// Property-grid proxy. ObjectID shows the owner's reference ID only when the goo refers to
        /// document geometry, and "none" otherwise.
        /// </summary>
        public class GH_InkListDataProxy : GH_GooProxy<GH_InkList>
        {
            public GH_InkListDataProxy(GH_InkList Value) : base(Value) { }
            public string ObjectID {
                get
                {
                    if (Owner.IsReferencedGeometry) {
                        return string.Format("{0}", Owner.ReferenceID);
                    }
                    else {
                        return "none";
                    }
                }
                set {
                    if (Owner.IsReferencedGeometry) {
                        // A string that is not a valid GUID throws in the Guid constructor and the
                        // exception is swallowed, so the ID stays as it was. The caches are
                        // cleared only after a successful change, and an unreferenced owner
                        // ignores the set.
                        try {
                            Guid id = new Guid(value);
                            Owner.ReferenceID = id;
                            Owner.ClearCaches();
                        }
                        catch {
                        }
                    }
                }
            }
        }
    }
}
