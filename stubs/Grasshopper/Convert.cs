// Stand-in for Grasshopper's GH_Convert: conversions between raw values and goo, as the
// plug-in calls them.
using System;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public enum GH_Conversion { Primary, Secondary, Both }

    public static class GH_Convert
    {
        /// <summary>The name as an expression variable: trimmed, otherwise as written.</summary>
        public static string ToVariableName(string name) => name?.Trim() ?? "";

        public static object Unwrap(object data) => data is IGH_Goo goo ? goo.ScriptVariable() : data;

        /// <summary>Wraps a raw value in the goo type that holds it.</summary>
        public static IGH_Goo ToGoo(object data)
        {
            switch (data)
            {
                case null: return null;
                case IGH_Goo goo: return goo;
                case int i: return new GH_Integer(i);
                case double d: return new GH_Number(d);
                case float f: return new GH_Number(f);
                case string s: return new GH_String(s);
                case bool b: return new GH_Boolean(b);
                case Point3d p: return new GH_Point(p);
                case Plane pl: return new GH_Plane(pl);
                case Complex c: return new GH_ComplexNumber(c);
                case GH_Variant v: return v.ToGoo();
                default: return new GH_ObjectWrapper(data);
            }
        }

        /// <summary>Converts data into goo of type T, casting where the types differ.</summary>
        public static bool ToGooT<T>(object data, out T result) where T : IGH_Goo
        {
            result = default(T);
            if (data == null) return false;
            if (data is T t) { result = t; return true; }
            var goo = ToGoo(data);
            if (goo is T g) { result = g; return true; }
            if (typeof(T).IsAbstract || typeof(T).IsInterface) return false;
            var target = (T)Activator.CreateInstance(typeof(T));
            if (!target.CastFrom(goo)) return false;
            result = target;
            return true;
        }

        /// <summary>Assigns a number to a numeric or text target.</summary>
        public static bool Assign<Q>(double value, ref Q target)
        {
            object v;
            if (typeof(Q) == typeof(double) || typeof(Q) == typeof(double?)) v = value;
            else if (typeof(Q) == typeof(int) || typeof(Q) == typeof(int?)) v = (int)Math.Round(value);
            else if (typeof(Q) == typeof(string)) v = value.ToString(CultureInfo.InvariantCulture);
            else if (typeof(Q) == typeof(GH_Number)) v = new GH_Number(value);
            else if (typeof(Q) == typeof(GH_Integer) && value == Math.Round(value)) v = new GH_Integer((int)value);
            else return false;
            target = (Q)v;
            return true;
        }

        public static bool ToDouble(object data, out double destination, GH_Conversion conversion_level)
        {
            destination = 0;
            data = Unwrap(data);
            switch (data)
            {
                case double d: destination = d; return true;
                case int i: destination = i; return true;
                case float f: destination = f; return true;
                case string s when conversion_level != GH_Conversion.Primary:
                    return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out destination);
                default: return false;
            }
        }

        public static bool ToInt32(object data, out int destination, GH_Conversion conversion_level)
        {
            destination = 0;
            if (!ToDouble(data, out double d, conversion_level)) return false;
            destination = (int)Math.Round(d);
            return true;
        }

        /// <summary>Reads a point written as "x, y, z", with or without braces.</summary>
        public static bool ToPoint3d(string text, ref Point3d point)
        {
            var parts = text.Trim().TrimStart('{').TrimEnd('}').Split(',');
            if (parts.Length != 3) return false;
            var xyz = new double[3];
            for (int i = 0; i < 3; i++)
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out xyz[i])) return false;
            point = new Point3d(xyz[0], xyz[1], xyz[2]);
            return true;
        }

        /// <summary>
        /// conversion_level is ignored in this stub, so any value GH_Point.CastFrom accepts is
        /// taken at every level, whereas Grasshopper's GH_Convert uses the level to limit which
        /// conversions are allowed.
        /// </summary>
        public static bool ToGHPoint(object data, GH_Conversion conversion_level, ref GH_Point destination)
        {
            var point = new GH_Point();
            if (!point.CastFrom(data)) return false;
            destination = point;
            return true;
        }

        /// <summary>Converts goo or a raw value into an expression variant; null when it can't.</summary>
        public static GH_Variant ToVariant(object data)
        {
            data = Unwrap(data);
            return data == null ? null : GH_Variant.FromObject(data);
        }
    }
}
