/*
 * Wraps an InkObject, a set of named members that can be data or geometry, as Grasshopper
 * geometric goo. Bounds and preview use the object's visible geometry group. Baking uses a
 * separate bakable set and bakes each member as its own Rhino object, tagged with its key. Write
 * stores the origin string, the visibility and bakability flag dictionaries as BinaryFormatter
 * bytes, and each member in its own indexed chunk. Read rebuilds these in the same order, with a
 * binder that admits only the flag dictionaries' types.
 */
using System.Linq;
using System;
using System.Reflection;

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

using Welredex.Data.Params;

namespace Welredex.Data
{
    // Class performs all (de)serialization tasks.
    public class GH_InkObject : GH_GeometricGoo<InkObject>, IGH_PreviewData, IGH_BakeAwareData, GH_IO.GH_ISerializable
    {
        /// <summary>
        /// Starts with an empty InkObject, so Value is not null right after construction.
        /// </summary>
        public GH_InkObject()
        {
            Value = new InkObject();
        }
        public GH_InkObject(InkObject data)
        {
            // A null argument becomes an empty InkObject, so the getters below do not meet a null
            // Value.
            if (data == null) { data = new InkObject(); }
            Value = data;
        }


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
                return Welredex.Data.Params.Constants.InkObject.name;
            }
        }
        public override string TypeDescription
        {
            get
            {
                return Welredex.Data.Params.Constants.InkObject.description;
            }
        }

        // Default GH_Goo stuff below here...
        #region Methods
        public override BoundingBox GetBoundingBox(Transform xform)
        {
            // Uses the same visible geometry group as Boundingbox and the preview methods, so the
            // bounds and the display agree.
            return Value.GetGeometryGroup_Visible().GetBoundingBox(xform);
        }
        public override IGH_GeometricGoo Transform(Transform xform)
        {
            return new GH_InkObject(Value.Transform(xform));
        }
        public override IGH_GeometricGoo Morph(SpaceMorph morph)
        {
            return new GH_InkObject(Value.Morph(morph));
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new GH_InkObject(Value.Duplicate());
        }

        public override string ToString()
        {
            return Value.ToString();
        }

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

        #endregion

        #region IGH_BakeAwareElement implementation

        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            // The result turns false when any member cannot bake or its bake fails, but the loop
            // still carries on with the remaining members.
            bool result = true;
            obj_guid = new Guid();

            var geoAssembleDict = Value.GetGeometryGroup_Bakable();

            List<Guid> groupGuids = new List<Guid>();

            foreach (KeyValuePair<string, IGH_GeometricGoo> keyValPair in geoAssembleDict) {

                ObjectAttributes att_key = Value.GetAttributes();

                // Each baked object gets a user-text entry whose name is the member's key and
                // whose value is the fixed tag, so the key can be found again on the Rhino object.
                att_key.SetUserString(keyValPair.Key,Constants.tagThisRhinoGeometry);

                // A member that does not implement IGH_BakeAwareData gives null here; it is not
                // baked, and the others still are.
                var bakeObj = keyValPair.Value as IGH_BakeAwareData;
                if (bakeObj == null) { result = false; continue; }
                // obj_guid ends up holding the GUID from the last member baked, and that is what
                // the caller receives.
                if (!bakeObj.BakeGeometry(doc, att_key, out obj_guid)) result = false;
                groupGuids.Add(obj_guid);
            }

            // Only two or more objects are grouped. For example, members "a" and "b" give one
            // Rhino group of two objects, while a single member stays ungrouped.
            if (groupGuids.Count>1) {
                doc.Groups.Add(groupGuids);
            }
            return result;
        }
        #endregion

        #region GH_ISerializable implementation

        public override bool Write(GH_IWriter writer)
        {
            bool result = true;
            try
            {

                // Origin is written as a plain string; Read takes it back from the same key and
                // passes it to the InkObject constructor.
                writer.SetString("m_origin", Value.Origin);

                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bformatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                System.IO.MemoryStream visms = new System.IO.MemoryStream();
                System.IO.MemoryStream bakms = new System.IO.MemoryStream();

                // Each flag dictionary is serialized to its own stream and stored as a separate
                // byte array, so the chunk holds them as opaque bytes.
                bformatter.Serialize(visms, Value.Visibility);
                bformatter.Serialize(bakms, Value.Bakability);

                writer.SetByteArray("m_visibility", visms.ToArray());
                writer.SetByteArray("m_bakability", bakms.ToArray());

                var memberdict_chunk = writer.CreateChunk("m_memberdict");
                int objIndex = 0;
                foreach(KeyValuePair<string, IGH_Goo> kvp in Value.MemberDict) {
                    // Pair chunks get consecutive indices starting at 0, and Read relies on this:
                    // it stops at the first missing index.
                    var memberdict_kvp_chunk = memberdict_chunk.CreateChunk("keyvaluepair", objIndex);
                    objIndex++;
                    string typeString = kvp.Value.GetType().FullName;
                    memberdict_kvp_chunk.SetString("key",kvp.Key);
                    memberdict_kvp_chunk.SetString("typeName",typeString);

                    // Each member goes into its own one-item tree, so GH_Structure's writer
                    // handles the member's goo type.
                    GH_Structure<IGH_Goo> tree = new GH_Structure<IGH_Goo>();
                    tree.Append(kvp.Value);
                    var value_chunk = memberdict_kvp_chunk.CreateChunk("value");

                    bool success = tree.Write(value_chunk);
                    if (success==false) result = false;

                }
            }
            catch(System.Exception) {
                // Any exception yields false instead of propagating to the caller.
                result = false;
            }
            finally {

            }
            return result;
        }

        public override bool Read(GH_IReader reader)
        {
            bool result = true;
            try
            {

                string originstr = reader.GetString("m_origin");
                byte[] vis = reader.GetByteArray("m_visibility");
                byte[] bak = reader.GetByteArray("m_bakability");
                System.IO.MemoryStream visms = new System.IO.MemoryStream();
                System.IO.MemoryStream bakms = new System.IO.MemoryStream();
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bformatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                // The binder limits what the formatter will construct to the types listed in
                // FlagDictionaryBinder. Anything else throws, and the catch below turns that into
                // false.
                bformatter.Binder = new FlagDictionaryBinder();

                visms.Write(vis,0,vis.Length);
                bakms.Write(bak,0,bak.Length);

                // Both streams are rewound after writing. Without this, Deserialize would start at
                // the end of the stream and find nothing to read.
                visms.Position = 0;
                bakms.Position = 0;

                var visdict = bformatter.Deserialize(visms) as Dictionary<string,bool>;
                var bakdict = bformatter.Deserialize(bakms) as Dictionary<string,bool>;

                Value = null;

                // read memberdict
                var memberdict = new Dictionary<string, IGH_Goo>();
                var memberdict_chunk = reader.FindChunk("m_memberdict");
                // Int32.MaxValue is only an upper bound; the loop ends at the first index that has
                // no chunk.
                for (int i=0; i<Int32.MaxValue;i++) {

                    var memberdict_kvp_chunk = memberdict_chunk.FindChunk("keyvaluepair",i);

                    if (memberdict_kvp_chunk==null) break;

                    string key_child = memberdict_kvp_chunk.GetString("key");
                    string type_child = memberdict_kvp_chunk.GetString("typeName");
                    var chunk_child = memberdict_kvp_chunk.FindChunk("value");

                    var type = chunk_child.Items[0].Type;
                    var i_child = chunk_child.Items[0];

                    GH_Structure<IGH_Goo> tree = new GH_Structure<IGH_Goo>();
                    if (tree.Read(chunk_child)) {
                        // The one-item tree written for this key is read back, and its first item
                        // becomes the member. A repeated key would make Add throw, and the read
                        // would return false.
                        memberdict.Add(key_child, tree.get_FirstItem(false));
                    }

                    else result = false;
                }

                // The object is built from the members and the origin first, and then the stored
                // flags are assigned, so they replace any flags the constructor set.
                Value = new InkObject(memberdict, originstr);
                Value.Visibility = visdict;
                Value.Bakability = bakdict;

            }
            catch(System.Exception) {
                result = false;
            }
            finally {
            }


            return result;
        }
        #endregion

        // Restricts deserialization of the stored flag dictionaries to the expected types.
        private sealed class FlagDictionaryBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// Covers the dictionary itself, the KeyValuePair array in which Dictionary's own
            /// serialization records its entries, and the default string comparer it records.
            /// </summary>
            private static readonly Type[] allowedTypes = new Type[] {
                typeof(Dictionary<string, bool>),
                typeof(KeyValuePair<string, bool>),
                typeof(KeyValuePair<string, bool>[]),
                EqualityComparer<string>.Default.GetType()
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Resolves the name without throwing. An unknown name gives null and falls through
                // to the exception below, as does any resolved type that is not in the list.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type != null && Array.IndexOf(allowedTypes, type) >= 0) return type;
                throw new System.Runtime.Serialization.SerializationException("Unexpected type in archive: " + typeName);
            }
        }

        public class GH_InkObjectDataProxy : GH_GooProxy<GH_InkObject>
        {
            public GH_InkObjectDataProxy(GH_InkObject Value) : base(Value) { }
            /// <summary>
            /// Shows the reference ID only for referenced geometry, and "none" otherwise. The
            /// setter ignores input that is not a GUID and does nothing for unreferenced objects.
            /// </summary>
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
