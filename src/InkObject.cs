/*
 * Holds a keyed set of Grasshopper values, some of them geometry, together with per-key visibility
 * and bake flags and an origin label. The Add methods insert or overwrite members, and the TryGet
 * methods for integers, numbers, text and booleans read them back only when the stored type name
 * matches. Duplicate underlies Transform and Morph, which work on and return the copy and leave
 * this object's dictionaries unchanged. Visibility and Bakability are separate dictionaries keyed
 * like MemberDict. A key missing from them counts as hidden or not bakable when geometry is
 * gathered, and RemoveKey keeps all three dictionaries in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;


namespace Welredex.Data
{
    [Serializable]
    public class InkObject
    {
        #region (new) members
        /// <summary>
        /// Origin label appended by ToString; it stays "?" unless a constructor or the setter
        /// provides one.
        /// </summary>
        string m_origin = "?";
        Dictionary<string, IGH_Goo> m_memberDict = new Dictionary<string, IGH_Goo>();
        /// <summary>
        /// Per-key flags read by GetGeometryGroup_Visible and GetGeometryGroup_Bakable; their
        /// entries are independent of MemberDict and may name keys it lacks.
        /// </summary>
        Dictionary<string, bool> m_visibility = new Dictionary<string, bool>();
        Dictionary<string, bool> m_bakability = new Dictionary<string, bool>();

        public string Origin
        {
            get { return m_origin; }
            set { m_origin = value; }
        }
        public Dictionary<string, IGH_Goo> MemberDict
        {
            get { return m_memberDict; }
        }
        public Dictionary<string, bool> Visibility
        {
            get { return m_visibility; }
            set { m_visibility = value; }
        }
        public Dictionary<string, bool> Bakability
        {
            get { return m_bakability; }
            set { m_bakability = value; }
        }

        #endregion

        #region constructors
        /// <summary>
        /// Empty constructor.
        /// </summary>
        public InkObject()
        {
            m_memberDict = new Dictionary<string, IGH_Goo>();
            m_visibility = new Dictionary<string, bool>();
            m_bakability = new Dictionary<string, bool>();
        }
        /// <summary>
        /// InkObject constructor which takes a dictionary of GH_Goo objects as an input.
        /// </summary>
        /// <param name="dataDict">Dictionary with a string key and GH_Goo object value to
        /// initialize the object.</param>
        public InkObject(Dictionary<string, IGH_Goo> dataDict)
        {
            // Stores the caller's dictionary itself, so later changes through either reference are
            // shared; visibility and bake flags start empty from the field initialisers.
            m_memberDict = dataDict;
        }
        public InkObject(Dictionary<string, IGH_Goo> dataDict, string origin)
        {
            m_origin = origin;
            m_memberDict = dataDict;
        }

        #endregion

        #region methods and functions




        /// <summary>
        /// Function which duplicates the InkObject. Referenced geometries are kept as they are.
        /// </summary>
        public InkObject Duplicate()
        {
            Dictionary<string, IGH_Goo> newDict = new Dictionary<string, IGH_Goo>();
            Dictionary<string, bool> newDict_vis = new Dictionary<string, bool>();
            Dictionary<string, bool> newDict_bak = new Dictionary<string, bool>();

            foreach (KeyValuePair<string, IGH_Goo> kvp in MemberDict)
            {
                // Referenced geometry keeps the same instance in the copy. Every other value,
                // including non-referenced geometry, is copied through its Duplicate method, and a
                // null value makes that call throw.
                IGH_GeometricGoo geoData = kvp.Value as IGH_GeometricGoo;
                if (geoData is IGH_GeometricGoo && geoData.IsReferencedGeometry)
                {
                    newDict.Add(kvp.Key, geoData);
                }
                else
                {
                    newDict.Add(kvp.Key, kvp.Value.Duplicate());
                }
            }

            if (Visibility.Count > 0)
            {
                // Flags are copied into new dictionaries, so changing them on the duplicate leaves
                // this object's flags untouched.
                foreach (KeyValuePair<string, bool> kvp in Visibility)
                {
                    newDict_vis.Add(kvp.Key, kvp.Value);
                }
            }

            if (Bakability.Count > 0)
            {
                foreach (KeyValuePair<string, bool> kvp in Bakability)
                {
                    newDict_bak.Add(kvp.Key, kvp.Value);
                }
            }

            InkObject o_iob = new InkObject(newDict, this.Origin);
            o_iob.Visibility = newDict_vis;
            o_iob.Bakability = newDict_bak;
            return o_iob;
        }

        public Rhino.DocObjects.ObjectAttributes GetAttributes()
        {
            Rhino.DocObjects.ObjectAttributes attrib = new Rhino.DocObjects.ObjectAttributes();

            foreach (KeyValuePair<string, IGH_Goo> kvp in this.MemberDict)
            {
                IGH_Goo value = kvp.Value;
                Type type = value.GetType();

                // Only non-geometric members become user strings, formatted as for export with a
                // '.' separator and no quotes; for example a number 2.5 under key "width" is
                // stored as width = 2.5.
                if (!typeof(IGH_GeometricGoo).IsAssignableFrom(type))
                {
                    attrib.SetUserString(kvp.Key, Utilities.Export.createStringValueForExport(kvp.Value, ".", false));
                }
            }

            return attrib;
        }

        /// <summary>
        /// Function which returns all visible geometries in the (IGHdata)Iob as a GeometryGroup
        /// </summary>
        /// <returns>GH_GeometryGroup containing all visible geometries in this object.</returns>
        public GH_GeometryGroup GetGeometryGroup_Visible()
        {
            GH_GeometryGroup o_group = new GH_GeometryGroup();
            // Walks the visibility keys rather than the members, so a member with no visibility
            // entry is never included, and a visible key whose member is missing or non-geometric
            // is skipped.
            foreach (string s in m_visibility.Keys)
            {
                if (m_visibility[s] && m_memberDict.ContainsKey(s))
                {
                    IGH_Goo value = m_memberDict[s];
                    Type type = value.GetType();

                    if (typeof(IGH_GeometricGoo).IsAssignableFrom(type))
                    {
                        o_group.Objects.Add((IGH_GeometricGoo)value);
                    }
                }
            }
            return o_group;
        }
        /// <summary>
        /// Function which returns all bakable geometries in the (IGHdata)Iob by their keys
        /// </summary>
        /// <returns>Dictionary containing all bakable geometries in this object.</returns>
        public Dictionary<string, IGH_GeometricGoo> GetGeometryGroup_Bakable()
        {
            Dictionary<string, IGH_GeometricGoo> o_group = new Dictionary<string, IGH_GeometricGoo>();
            foreach (KeyValuePair<string, IGH_Goo> kvp in this.m_memberDict)
            {
                // A geometric member is returned only if it has a bake entry set to true; the
                // result is keyed by the member keys.
                if (typeof(IGH_GeometricGoo).IsAssignableFrom(kvp.Value.GetType()) && m_bakability.ContainsKey(kvp.Key) && Bakability[kvp.Key])
                {
                    o_group.Add(kvp.Key, (IGH_GeometricGoo)kvp.Value);
                }
            }
            return o_group;
        }



        /// <summary>
        /// Function which provides information about an InkObject in a string format.
        /// </summary>
        public override string ToString()
        {
            // For keys a and b with origin "?", this yields the name constant followed by " (2
            // keys) {a, b} ?".
            string info = Params.Constants.InkObject.name + " (" + MemberDict.Count.ToString() + " keys) {";
            int id = 0;
            foreach (string s in m_memberDict.Keys)
            {
                if(id != 0)
                {
                    info = info + ", ";
                }
                info = info + s;
                id = id + 1;
            }
            info = info + "} ";
            info = info + Origin;
            return info;
        }
        /// <summary>
        /// Function which transforms all geometric data members of a duplicate of the InkObject
        /// and outputs that duplicate.
        /// </summary>
        /// <returns>Transformed InkObject.</returns>
        public InkObject Transform(Rhino.Geometry.Transform xform)
        {
            InkObject obj = this.Duplicate();
            // Keys are enumerated from this object while writes go to the duplicate's dictionary,
            // so the enumerated dictionary is never modified during the loop.
            foreach (string key in this.MemberDict.Keys)
            {
                if (typeof(IGH_GeometricGoo).IsAssignableFrom(obj.MemberDict[key].GetType()))
                {
                    IGH_GeometricGoo geo = (IGH_GeometricGoo)obj.MemberDict[key];
                    obj.m_memberDict[key] = geo.Transform(xform);
                }
            }
            return obj;
        }
        /// <summary>
        /// Same steps as Transform, applying a space morph to each geometric member of a copy and
        /// returning that copy.
        /// </summary>
        public InkObject Morph(Rhino.Geometry.SpaceMorph morph)
        {
            InkObject obj = this.Duplicate();
            foreach (string key in this.MemberDict.Keys)
            {
                if (typeof(IGH_GeometricGoo).IsAssignableFrom(obj.MemberDict[key].GetType()))
                {
                    IGH_GeometricGoo geo = (IGH_GeometricGoo)obj.MemberDict[key];
                    obj.m_memberDict[key] = geo.Morph(morph);
                }
            }
            return obj;
        }
        #endregion

        #region InkObject Modifiers
        /// <summary>
        /// Removes the key from the members and from both flag dictionaries, so no stale flag
        /// remains for a later member added under the same key.
        /// </summary>
        public void RemoveKey(string key)
        {
            if (MemberDict.ContainsKey(key)) { MemberDict.Remove(key); }
            if (Visibility.ContainsKey(key)) { Visibility.Remove(key); }
            if (Bakability.ContainsKey(key)) { Bakability.Remove(key); }
        }

        public int GetOrderIndependentHashCode()
        {
            // Sums the hashes of the keys only, so values are ignored and key order does not
            // matter: {a, b} and {b, a} give the same result. Integer addition wraps on overflow
            // in the default unchecked context. Export.getUniqueKeys uses this result to scan each
            // key set once.
            int o_hs = 1;

            foreach (string s in MemberDict.Keys.ToList())
            {
                o_hs = o_hs + (s.GetHashCode());
            }
            
            return o_hs;
        }

        /// <summary>
        /// Adds or replaces the member as a Grasshopper integer; visibility and bake flags are left
        /// as they are.
        /// </summary>
        public void AddInteger(string key, int value)
        {
            if (MemberDict.ContainsKey(key))
            {
                MemberDict[key] = new GH_Integer(value);
            }
            else
            {
                MemberDict.Add(key, new GH_Integer(value));
            }
        }

        public int? TryGetInteger(string key)
        {
            int? value = null;
            // The stored type name must be "Integer", so a number stored under the key returns
            // null here even if it holds a whole value.
            if (MemberDict.ContainsKey(key) && MemberDict[key].TypeName == "Integer")
            {
                MemberDict[key].CastTo<int?>(out value);
                return value;
            }
            else
            {
                return null;
            }
        }

        public void AddDouble(string key, double value)
        {
            if (MemberDict.ContainsKey(key))
            {
                MemberDict[key] = new GH_Number(value);
            }
            else
            {
                MemberDict.Add(key, new GH_Number(value));
            }
        }

        public double? TryGetDouble(string key)
        {
            double? value = null;
            // Returns a value only for members whose type name is "Number"; an integer member
            // yields null rather than being widened.
            if (MemberDict.ContainsKey(key) && MemberDict[key].TypeName == "Number")
            {
                MemberDict[key].CastTo<double?>(out value);
                return value;
            }
            else
            {
                return null;
            }
        }

        public void AddString(string key, string value)
        {
            if (MemberDict.ContainsKey(key))
            {
                MemberDict[key] = new GH_String(value);
            }
            else
            {
                MemberDict.Add(key, new GH_String(value));
            }
        }

        public string TryGetString(string key)
        {
            string value = null;
            // Only members typed "Text" are returned; any other type, or a missing key, gives
            // null.
            if (MemberDict.ContainsKey(key) && MemberDict[key].TypeName == "Text")
            {
                MemberDict[key].CastTo<string>(out value);
                return value;
            }
            else
            {
                return null;
            }
        }

        public void AddBool(string key, bool value)
        {
            if (MemberDict.ContainsKey(key))
            {
                MemberDict[key] = new GH_Boolean(value);
            }
            else
            {
                MemberDict.Add(key, new GH_Boolean(value));
            }
        }

        public bool? TryGetBool(string key)
        {
            bool? value = null;
            // Returns null unless the member's type name is "Boolean", so a text value "true" is
            // not read as a boolean.
            if (MemberDict.ContainsKey(key) && MemberDict[key].TypeName == "Boolean")
            {
                MemberDict[key].CastTo<bool?>(out value);
                return value;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Wraps any object in a GH_ObjectWrapper and replaces an existing member under the key,
        /// without setting any flags.
        /// </summary>
        public void AddGeometry(string key, object value)
        {
            if (MemberDict.ContainsKey(key))
            {
                MemberDict[key] = new GH_ObjectWrapper(value);
            }
            else
            {
                MemberDict.Add(key, new GH_ObjectWrapper(value));
            }
        }

        public void AddGeometry(string key, object value, bool visible, bool bakable)
        {
            if (MemberDict.ContainsKey(key))
            {
                MemberDict[key] = new GH_ObjectWrapper(value);
            }
            else
            {
                MemberDict.Add(key, new GH_ObjectWrapper(value));
            }
            // The indexer sets both flags whether or not the key already had entries, so a
            // repeated call overwrites earlier flags.
            Visibility[key] = visible;
            Bakability[key] = bakable;
        }

        /// <summary>
        /// Returns whatever member is stored under the key, with no check that it is geometry.
        /// </summary>
        public IGH_Goo TryGetGeometry(string key)
        {
            IGH_Goo value = null;
            if (MemberDict.ContainsKey(key))
            {
                value = MemberDict[key];
                return value;
            }
            else
            {
                return null;
            }
        }
        #endregion
    }
}
