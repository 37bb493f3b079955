// Stand-in for RhinoCommon (Rhino is a CAD host and cannot run here): plain geometry types,
// object attributes and one document with an object table and a group table.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;

namespace Rhino.Geometry
{
    public struct Vector3d
    {
        public double X, Y, Z;
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    public struct Point3d
    {
        public double X, Y, Z;
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public void Transform(Transform xform) { this = xform * this; }
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    public struct Plane
    {
        public Point3d Origin;
        public Vector3d XAxis, YAxis, ZAxis;
        public Plane(Point3d origin, Vector3d x, Vector3d y)
        {
            Origin = origin; XAxis = x; YAxis = y;
            // The axes are kept exactly as given, and ZAxis is their plain cross product.
            // RhinoCommon's Plane constructor instead unitizes the X axis and makes the Y axis
            // perpendicular to it.
            ZAxis = new Vector3d(x.Y * y.Z - x.Z * y.Y, x.Z * y.X - x.X * y.Z, x.X * y.Y - x.Y * y.X);
        }
        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
        public bool Transform(Transform xform)
        {
            Point3d o = xform * Origin, x = xform * (Origin + XAxis), y = xform * (Origin + YAxis);
            this = new Plane(o, x - o, y - o);
            return true;
        }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "O({0}) Z({1})", Origin, ZAxis);
    }

    /// <summary>A 4x4 affine transformation.</summary>
    public struct Transform
    {
        public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33;
        public static Transform Identity => new Transform { M00 = 1, M11 = 1, M22 = 1, M33 = 1 };
        public static Transform Translation(Vector3d v)
        {
            var t = Identity; t.M03 = v.X; t.M13 = v.Y; t.M23 = v.Z; return t;
        }
        public static Point3d operator *(Transform t, Point3d p) => new Point3d(
            t.M00 * p.X + t.M01 * p.Y + t.M02 * p.Z + t.M03,
            t.M10 * p.X + t.M11 * p.Y + t.M12 * p.Z + t.M13,
            t.M20 * p.X + t.M21 * p.Y + t.M22 * p.Z + t.M23);
    }

    public struct BoundingBox
    {
        public Point3d Min, Max;
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
        public BoundingBox(IEnumerable<Point3d> points)
        {
            this = Empty;
            foreach (var p in points) Union(p);
        }
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 1, 1), new Point3d(-1, -1, -1));
        public bool IsValid => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public void Union(Point3d p) => Union(new BoundingBox(p, p));
        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            if (!IsValid) { this = other; return; }
            Min = new Point3d(Math.Min(Min.X, other.Min.X), Math.Min(Min.Y, other.Min.Y), Math.Min(Min.Z, other.Min.Z));
            Max = new Point3d(Math.Max(Max.X, other.Max.X), Math.Max(Max.Y, other.Max.Y), Math.Max(Max.Z, other.Max.Z));
        }
        public static BoundingBox Union(BoundingBox a, BoundingBox b) { a.Union(b); return a; }
        public override string ToString() => IsValid ? "(" + Min + ") - (" + Max + ")" : "Empty";
    }

    /// <summary>A deformation of space: each point is moved by MorphPoint.</summary>
    public abstract class SpaceMorph
    {
        public abstract Point3d MorphPoint(Point3d point);
    }
}

namespace Rhino.DocObjects
{
    public class ObjectAttributes
    {
        readonly NameValueCollection m_strings = new NameValueCollection();
        readonly List<int> m_groups = new List<int>();
        public bool SetUserString(string key, string value) { m_strings[key] = value; return true; }
        public NameValueCollection GetUserStrings() => new NameValueCollection(m_strings);
        public void AddToGroup(int index) { if (!m_groups.Contains(index)) m_groups.Add(index); }
        public int[] GetGroupList() => m_groups.Count == 0 ? null : m_groups.ToArray();
        public ObjectAttributes Duplicate()
        {
            var a = new ObjectAttributes();
            a.m_strings.Add(m_strings);
            a.m_groups.AddRange(m_groups);
            return a;
        }
    }

    /// <summary>An object of the document: an id, its attributes and its geometry.</summary>
    public class RhinoObject
    {
        public Guid Id { get; internal set; }
        public ObjectAttributes Attributes { get; internal set; }
        public object Geometry { get; internal set; }
    }
}

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        readonly List<RhinoObject> m_objects = new List<RhinoObject>();
        public int Count => m_objects.Count;
        public Guid AddPoint(Geometry.Point3d point, ObjectAttributes attributes) => Add(point, attributes);
        public Guid Add(object geometry, ObjectAttributes attributes)
        {
            var obj = new RhinoObject { Id = Guid.NewGuid(), Attributes = (attributes ?? new ObjectAttributes()).Duplicate(), Geometry = geometry };
            m_objects.Add(obj);
            return obj.Id;
        }
        public RhinoObject Find(Guid id) => m_objects.FirstOrDefault(o => o.Id == id);
        public IEnumerator<RhinoObject> GetEnumerator() => m_objects.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GroupTable
    {
        readonly ObjectTable m_objects;
        internal GroupTable(ObjectTable objects) { m_objects = objects; }
        public int Count { get; private set; }
        /// <summary>Makes a new group of these objects and returns its index.</summary>
        public int Add(IEnumerable<Guid> objectIds)
        {
            int index = Count++;
            foreach (var id in objectIds) m_objects.Find(id)?.Attributes.AddToGroup(index);
            return index;
        }
    }
}

namespace Rhino
{
    public class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; set; } = new RhinoDoc();
        public RhinoDoc() { Objects = new DocObjects.Tables.ObjectTable(); Groups = new DocObjects.Tables.GroupTable(Objects); }
        public DocObjects.Tables.ObjectTable Objects { get; }
        public DocObjects.Tables.GroupTable Groups { get; }
    }
}

namespace Rhino.Display
{
    /// <summary>The viewport: records what was drawn into it.</summary>
    public class DisplayPipeline
    {
        public List<string> Drawn { get; } = new List<string>();
        /// <summary>
        /// This stub only appends a line of text to Drawn and ignores the colour, while
        /// RhinoCommon's DrawPoint draws the point in the viewport.
        /// </summary>
        public void DrawPoint(Geometry.Point3d point, System.Drawing.Color color) => Drawn.Add("point " + point);
    }
}
