/*
 * Helpers for merging InkObjects, evaluating an expression that compares two values, and appending
 * a directory separator to a path. mergeMultipleInkObjects consumes the fixed GUID key that
 * readFromRhinoObject assigns to multi-object geometry. checkIfEqual relies on
 * addToParserExpression to bind its two operands as parser variables.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Types;
using Welredex.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI.Canvas;
using System.Windows.Forms;
using Rhino.Geometry;

namespace Welredex.Data.Utilities
{
    public class Utils
    {

        /// <summary>
        /// Merges the members of several objects, where the first non-null value for a key wins and
        /// later duplicates are dropped. Geometry values are marked visible and bakable. Geometry
        /// under the fixed GUID key is renamed by the position of its source object, so the first
        /// object's becomes "rhinoObject" and the third's "rhinoObject3".
        /// </summary>
        public static InkObject mergeMultipleInkObjects(GH_Component component, List<InkObject> iobs)
        {
            int objCount = 1;
            Dictionary<string, IGH_Goo> memberDict = new Dictionary<string, IGH_Goo>();
            Dictionary<string, bool> visibilityDict = new Dictionary<string, bool>();
            Dictionary<string, bool> bakabilityDict = new Dictionary<string, bool>();

            foreach (InkObject iob in iobs)
            {
                foreach (var member in iob.MemberDict)
                {
                    bool valueIsGeometry = member.Value != null && typeof(IGH_GeometricGoo).IsAssignableFrom((member.Value.GetType()));

                    // A non-geometry value under the GUID key skips this rename and is merged like
                    // any other member.
                    if (member.Key == "c9653f08-7fe6-4c36-ae6d-0a7df832f3a3" && valueIsGeometry)
                    {
                        string rhinoObjKey = "rhinoObject";
                        if (objCount != 1)
                        {
                            rhinoObjKey += objCount.ToString();
                        }

                        memberDict.Add(rhinoObjKey, member.Value);
                        visibilityDict.Add(rhinoObjKey, true);
                        bakabilityDict.Add(rhinoObjKey, true);

                        continue;
                    }
                    if (!memberDict.ContainsKey(member.Key) && member.Value != null)
                    {
                        memberDict.Add(member.Key, member.Value);
                        if (valueIsGeometry)
                        {
                            visibilityDict.Add(member.Key, true);
                            bakabilityDict.Add(member.Key, true);
                        }



                    }
                }
                // The counter advances once per input object, even for objects with no GUID key,
                // so the numbering follows position in the list.
                objCount++;
            }
            InkObject resultObj = new InkObject(memberDict,"Rhino Reference");
            resultObj.Visibility = visibilityDict;
            resultObj.Bakability = bakabilityDict;
            return resultObj;

        }

        /// <summary>
        /// The queue must already be tokenized with the variables a and b. Variables are cleared
        /// first so that values from earlier calls do not linger, and the result is read as a
        /// boolean.
        /// </summary>
        public static bool checkIfEqual(GH_ExpressionParser parser,Queue<GH_ParserSymbol> queue, IGH_Goo a, IGH_Goo b)
        {
            parser.ClearVariables();
            addToParserExpression("a", a, parser, out parser);
            addToParserExpression("b", b, parser, out parser);

            return parser.Evaluate(queue)._Bool;
        }

        /// <summary>
        /// Exact type matches pick the conversion, so a subclass of one of these goo types is not
        /// matched. Null input and unsupported types are both bound as a null string. The out
        /// parameter returns the same parser instance.
        /// </summary>
        public static void addToParserExpression(string varname, IGH_Goo goo, GH_ExpressionParser parser, out GH_ExpressionParser _parser)
        {
            var var_name = GH_Convert.ToVariableName(varname);
            var var_type = goo?.GetType();
            if(goo == null)
            {
                parser.AddVariable(var_name, (string)null);
            }
            else if (var_type == typeof(GH_Boolean))
            {
                goo.CastTo<bool>(out bool value);
                parser.AddVariable(var_name, value);

            }
            else if (var_type == typeof(GH_Integer))
            {
                goo.CastTo<int>(out int value);
                parser.AddVariable(var_name, value);
            }
            else if (var_type == typeof(GH_Number))
            {
                goo.CastTo<double>(out double value);
                parser.AddVariable(var_name, value);
            }
            else if (var_type == typeof(GH_String))
            {
                goo.CastTo<string>(out string value);
                parser.AddVariable(var_name, value);
            }
            else if (var_type == typeof(GH_Point))
            {
                goo.CastTo<Point3d>(out Point3d value);
                parser.AddVariable(var_name, value);
            }
            else if (var_type == typeof(GH_Plane))
            {
                goo.CastTo<Plane>(out Plane value);
                parser.AddVariable(var_name, value);
            }
            else if (var_type == typeof(GH_ComplexNumber))
            {
                goo.CastTo<Grasshopper.Kernel.Types.Complex>(out Grasshopper.Kernel.Types.Complex value);
                parser.AddVariable(var_name, value);
            }
            else
            {
                parser.AddVariable(var_name, (string)null);
            }

            _parser = parser;
        }

        /// <summary>
        /// Appends a separator in the style the path already uses. "C:/data" becomes "C:/data/" and
        /// "C:\data " becomes "C:\data\". Trailing whitespace is trimmed first. An empty path
        /// becomes the platform separator alone.
        /// </summary>
        public static string PathAddBackslash(string path)
        {
            if (path == null) throw new ArgumentNullException("path");
            path = path.TrimEnd();
            if (endsInDirectorySeparator(path))
                return path;
            else
            return path + GetThePathSeparatorBeingUsed(path).ToString();
        }
        private static bool endsInDirectorySeparator(string path)
        {
            // An empty path counts as not ending in a separator, so it receives one.
            if (path.Length == 0)
                return false;
            char ch = path[path.Length - 1];
            return ch == Path.DirectorySeparatorChar || ch == Path.AltDirectorySeparatorChar;
        }
        private static char GetThePathSeparatorBeingUsed(string path)
        {
            // Any forward slash anywhere decides the style, so a mixed path such as C:\a/b gets
            // "/" appended. On Windows the alternate separator is "/".
            if (path.Contains(Path.AltDirectorySeparatorChar))
                return Path.AltDirectorySeparatorChar;
            return Path.DirectorySeparatorChar;
        }
    }
}
