// Stand-in for Grasshopper's goo types (Grasshopper.Kernel.Types): values wrapped for the
// solver, with casts, previews, baking and GH_IO serialisation.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>
    /// Imitates Grasshopper's goo types, which wrap integers, numbers, text, booleans, complex
    /// numbers, any object, points, planes and groups of geometry. Each type has its own cast from
    /// other values and reads and writes itself through GH_IO under short keys. The geometric types
    /// also give bounding boxes, transforms, morphs, viewport previews and baking.
    /// </summary>
    public interface IGH_Goo : GH_IO.GH_ISerializable
    {
        bool IsValid { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        bool CastFrom(object source);
        bool CastTo<Q>(out Q target);
        object ScriptVariable();
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected T m_value;
        public GH_Goo() { }
        public GH_Goo(T value) { m_value = value; }
        public virtual T Value { get { return m_value; } set { m_value = value; } }
        public abstract bool IsValid { get; }
        public abstract string TypeName { get; }
        public abstract string TypeDescription { get; }
        public abstract IGH_Goo Duplicate();
        public override string ToString() => m_value == null ? "Null" : m_value.ToString();
        public virtual object ScriptVariable() => Value;

        public virtual bool CastFrom(object source)
        {
            if (source is IGH_Goo goo && !(source is T)) source = goo.ScriptVariable();
            if (source is T value) { Value = value; return true; }
            return false;
        }

        public virtual bool CastTo<Q>(ref Q target)
        {
            if (Value is Q q) { target = q; return true; }
            if (typeof(Q).IsInstanceOfType(this)) { target = (Q)(object)this; return true; }
            return false;
        }

        bool IGH_Goo.CastTo<Q>(out Q target)
        {
            target = default(Q);
            return CastTo(ref target);
        }

        public virtual bool Write(GH_IWriter writer) => true;
        public virtual bool Read(GH_IReader reader) => true;
    }

    public interface IGH_GeometricGoo : IGH_Goo
    {
        BoundingBox Boundingbox { get; }
        BoundingBox GetBoundingBox(Transform xform);
        IGH_GeometricGoo Transform(Transform xform);
        IGH_GeometricGoo Morph(SpaceMorph xmorph);
        IGH_GeometricGoo DuplicateGeometry();
        Guid ReferenceID { get; set; }
        bool IsReferencedGeometry { get; }
        void ClearCaches();
    }

    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
    {
        public GH_GeometricGoo() { }
        public GH_GeometricGoo(T value) : base(value) { }
        public Guid ReferenceID { get; set; }
        public bool IsReferencedGeometry => ReferenceID != Guid.Empty;
        public virtual void ClearCaches() { }
        public abstract BoundingBox Boundingbox { get; }
        public abstract BoundingBox GetBoundingBox(Transform xform);
        public abstract IGH_GeometricGoo Transform(Transform xform);
        public abstract IGH_GeometricGoo Morph(SpaceMorph xmorph);
        public abstract IGH_GeometricGoo DuplicateGeometry();
        public override IGH_Goo Duplicate() => DuplicateGeometry();
    }

    /// <summary>What a viewport hands to previewable data.</summary>
    public class GH_PreviewWireArgs
    {
        public GH_PreviewWireArgs(Rhino.Display.DisplayPipeline pipeline, Color color) { Pipeline = pipeline; Color = color; }
        public Rhino.Display.DisplayPipeline Pipeline { get; }
        public Color Color { get; }
    }

    public class GH_PreviewMeshArgs
    {
        public GH_PreviewMeshArgs(Rhino.Display.DisplayPipeline pipeline) { Pipeline = pipeline; }
        public Rhino.Display.DisplayPipeline Pipeline { get; }
    }

    public interface IGH_PreviewData
    {
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(GH_PreviewWireArgs args);
        void DrawViewportMeshes(GH_PreviewMeshArgs args);
    }

    public interface IGH_BakeAwareData
    {
        bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid);
    }

    public class GH_Integer : GH_Goo<int>
    {
        public GH_Integer() { }
        public GH_Integer(int value) : base(value) { }
        public override bool IsValid => true;
        public override string TypeName => "Integer";
        public override string TypeDescription => "A whole number";
        public override IGH_Goo Duplicate() => new GH_Integer(Value);
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
        public override bool CastFrom(object source) => GH_Convert.ToInt32(source, out m_value, GH_Conversion.Both);
        public override bool CastTo<Q>(ref Q target) => base.CastTo(ref target) || GH_Convert.Assign(Value, ref target);
        public override bool Write(GH_IWriter writer) { writer.SetInt32("v", Value); return true; }
        public override bool Read(GH_IReader reader) { Value = reader.GetInt32("v"); return true; }
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number() { }
        public GH_Number(double value) : base(value) { }
        public override bool IsValid => !double.IsNaN(Value);
        public override string TypeName => "Number";
        public override string TypeDescription => "A floating point number";
        public override IGH_Goo Duplicate() => new GH_Number(Value);
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
        public override bool CastFrom(object source) => GH_Convert.ToDouble(source, out m_value, GH_Conversion.Both);
        public override bool CastTo<Q>(ref Q target) => base.CastTo(ref target) || GH_Convert.Assign(Value, ref target);
        public override bool Write(GH_IWriter writer) { writer.SetDouble("v", Value); return true; }
        public override bool Read(GH_IReader reader) { Value = reader.GetDouble("v"); return true; }
    }

    public class GH_String : GH_Goo<string>
    {
        public GH_String() { m_value = ""; }
        public GH_String(string value) : base(value) { }
        public override bool IsValid => Value != null;
        public override string TypeName => "Text";
        public override string TypeDescription => "A line of text";
        public override IGH_Goo Duplicate() => new GH_String(Value);
        public override string ToString() => Value;
        public override bool CastFrom(object source)
        {
            if (source is IGH_Goo goo) source = goo.ScriptVariable();
            if (source == null) return false;
            Value = source is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : source.ToString();
            return true;
        }
        public override bool Write(GH_IWriter writer) { writer.SetString("v", Value); return true; }
        public override bool Read(GH_IReader reader) { Value = reader.GetString("v"); return true; }
    }

    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean() { }
        public GH_Boolean(bool value) : base(value) { }
        public override bool IsValid => true;
        public override string TypeName => "Boolean";
        public override string TypeDescription => "True or false";
        public override IGH_Goo Duplicate() => new GH_Boolean(Value);
        public override string ToString() => Value ? "True" : "False";
        public override bool CastFrom(object source)
        {
            if (source is IGH_Goo goo) source = goo.ScriptVariable();
            if (source is bool b) { Value = b; return true; }
            if (source is int i) { Value = i != 0; return true; }
            if (source is string s && bool.TryParse(s.Trim(), out b)) { Value = b; return true; }
            return false;
        }
        public override bool Write(GH_IWriter writer) { writer.SetBoolean("v", Value); return true; }
        public override bool Read(GH_IReader reader) { Value = reader.GetBoolean("v"); return true; }
    }

    public struct Complex
    {
        public double Real, Imaginary;
        public Complex(double real, double imaginary) { Real = real; Imaginary = imaginary; }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}i", Real, Imaginary < 0 ? "-" : "+", Math.Abs(Imaginary));
    }

    public class GH_ComplexNumber : GH_Goo<Complex>
    {
        public GH_ComplexNumber() { }
        public GH_ComplexNumber(Complex value) : base(value) { }
        public override bool IsValid => true;
        public override string TypeName => "Complex";
        public override string TypeDescription => "A complex number";
        public override IGH_Goo Duplicate() => new GH_ComplexNumber(Value);
        public override bool Write(GH_IWriter writer) { writer.SetDouble("re", Value.Real); writer.SetDouble("im", Value.Imaginary); return true; }
        public override bool Read(GH_IReader reader) { Value = new Complex(reader.GetDouble("re"), reader.GetDouble("im")); return true; }
    }

    /// <summary>Wraps any object; an empty wrapper stands for an empty value.</summary>
    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper() { }
        public GH_ObjectWrapper(object value) : base(value) { }
        public override bool IsValid => Value != null;
        public override string TypeName => "Generic Data";
        public override string TypeDescription => "Any object";
        public override IGH_Goo Duplicate() => new GH_ObjectWrapper(Value);
        public override string ToString() => Value == null ? "<empty>" : Value.ToString();
        public override bool CastFrom(object source) { Value = source; return true; }
    }

    public class GH_Point : GH_GeometricGoo<Point3d>, IGH_PreviewData, IGH_BakeAwareData
    {
        public GH_Point() { }
        public GH_Point(Point3d value) : base(value) { }
        public override bool IsValid => true;
        public override string TypeName => "Point";
        public override string TypeDescription => "A 3D point";
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{{0}, {1}, {2}}}", Value.X, Value.Y, Value.Z);
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Point(Value) { ReferenceID = ReferenceID };
        public override BoundingBox Boundingbox => new BoundingBox(Value, Value);
        public BoundingBox ClippingBox => Boundingbox;
        public override BoundingBox GetBoundingBox(Transform xform) { var p = xform * Value; return new BoundingBox(p, p); }
        public override IGH_GeometricGoo Transform(Transform xform) => new GH_Point(xform * Value);
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) => new GH_Point(xmorph.MorphPoint(Value));
        public override bool CastFrom(object source)
        {
            if (source is IGH_Goo goo) source = goo.ScriptVariable();
            if (source is Point3d p) { Value = p; return true; }
            return source is string s && GH_Convert.ToPoint3d(s, ref m_value);
        }
        public void DrawViewportWires(GH_PreviewWireArgs args) => args.Pipeline.DrawPoint(Value, args.Color);
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            obj_guid = doc.Objects.AddPoint(Value, att);
            return obj_guid != Guid.Empty;
        }
        public override bool Write(GH_IWriter writer)
        {
            writer.SetDouble("x", Value.X); writer.SetDouble("y", Value.Y); writer.SetDouble("z", Value.Z);
            return true;
        }
        public override bool Read(GH_IReader reader)
        {
            Value = new Point3d(reader.GetDouble("x"), reader.GetDouble("y"), reader.GetDouble("z"));
            return true;
        }
    }

    public class GH_Plane : GH_GeometricGoo<Plane>, IGH_PreviewData, IGH_BakeAwareData
    {
        public GH_Plane() { m_value = Plane.WorldXY; }
        public GH_Plane(Plane value) : base(value) { }
        public override bool IsValid => true;
        public override string TypeName => "Plane";
        public override string TypeDescription => "A 3D plane";
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Plane(Value) { ReferenceID = ReferenceID };
        public override BoundingBox Boundingbox => new BoundingBox(Value.Origin, Value.Origin);
        public BoundingBox ClippingBox => Boundingbox;
        public override BoundingBox GetBoundingBox(Transform xform) { var p = xform * Value.Origin; return new BoundingBox(p, p); }
        public override IGH_GeometricGoo Transform(Transform xform) { var p = Value; p.Transform(xform); return new GH_Plane(p); }
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            var p = Value;
            Point3d o = xmorph.MorphPoint(p.Origin);
            return new GH_Plane(new Plane(o, xmorph.MorphPoint(p.Origin + p.XAxis) - o, xmorph.MorphPoint(p.Origin + p.YAxis) - o));
        }
        /// <summary>
        /// This stub draws only the plane's origin, as a point. Grasshopper draws the plane itself
        /// with its axes.
        /// </summary>
        public void DrawViewportWires(GH_PreviewWireArgs args) => args.Pipeline.DrawPoint(Value.Origin, args.Color);
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            obj_guid = doc.Objects.Add(Value, att);
            return obj_guid != Guid.Empty;
        }
        public override bool Write(GH_IWriter writer)
        {
            var p = Value;
            writer.SetDouble("ox", p.Origin.X); writer.SetDouble("oy", p.Origin.Y); writer.SetDouble("oz", p.Origin.Z);
            writer.SetDouble("xx", p.XAxis.X); writer.SetDouble("xy", p.XAxis.Y); writer.SetDouble("xz", p.XAxis.Z);
            writer.SetDouble("yx", p.YAxis.X); writer.SetDouble("yy", p.YAxis.Y); writer.SetDouble("yz", p.YAxis.Z);
            return true;
        }
        public override bool Read(GH_IReader reader)
        {
            Value = new Plane(new Point3d(reader.GetDouble("ox"), reader.GetDouble("oy"), reader.GetDouble("oz")),
                new Vector3d(reader.GetDouble("xx"), reader.GetDouble("xy"), reader.GetDouble("xz")),
                new Vector3d(reader.GetDouble("yx"), reader.GetDouble("yy"), reader.GetDouble("yz")));
            return true;
        }
    }

    /// <summary>A group of geometric goo that previews, bakes and transforms its members.</summary>
    public class GH_GeometryGroup : GH_GeometricGoo<List<IGH_GeometricGoo>>, IGH_PreviewData
    {
        public GH_GeometryGroup() { m_value = new List<IGH_GeometricGoo>(); }
        public List<IGH_GeometricGoo> Objects => Value;
        public override bool IsValid => true;
        public override string TypeName => "Group";
        public override string TypeDescription => "A group of geometry";
        public override string ToString() => "Group (" + Objects.Count + " objects)";
        public override IGH_GeometricGoo DuplicateGeometry() => Apply(g => g.DuplicateGeometry());
        public override BoundingBox Boundingbox => GetBoundingBox(Rhino.Geometry.Transform.Identity);
        public BoundingBox ClippingBox => Boundingbox;
        public override BoundingBox GetBoundingBox(Transform xform)
        {
            var box = BoundingBox.Empty;
            foreach (var g in Objects) box.Union(g.GetBoundingBox(xform));
            return box;
        }
        public override IGH_GeometricGoo Transform(Transform xform) => Apply(g => g.Transform(xform));
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) => Apply(g => g.Morph(xmorph));
        GH_GeometryGroup Apply(Func<IGH_GeometricGoo, IGH_GeometricGoo> f)
        {
            var group = new GH_GeometryGroup();
            group.Objects.AddRange(Objects.Select(f));
            return group;
        }
        public void DrawViewportWires(GH_PreviewWireArgs args) { foreach (var g in Objects.OfType<IGH_PreviewData>()) g.DrawViewportWires(args); }
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { foreach (var g in Objects.OfType<IGH_PreviewData>()) g.DrawViewportMeshes(args); }

        /// <summary>Bakes every bakeable member and groups them; obj_guid gets the last id.</summary>
        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, ref Guid obj_guid)
        {
            var ids = new List<Guid>();
            foreach (var g in Objects.OfType<IGH_BakeAwareData>())
                if (g.BakeGeometry(doc, att, out obj_guid)) ids.Add(obj_guid);
            if (ids.Count > 1) doc.Groups.Add(ids);
            return ids.Count > 0;
        }
    }

    /// <summary>Base of the property proxies the host shows for a goo.</summary>
    public abstract class GH_GooProxy<T> where T : IGH_Goo
    {
        protected GH_GooProxy(T owner) { Owner = owner; }
        public T Owner { get; }
    }
}
