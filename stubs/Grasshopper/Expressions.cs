// Stand-in for Grasshopper's expression engine (Grasshopper.Kernel.Expressions): it tokenises an
// expression into the symbol queue and hands the evaluation on to NCalc (NuGet NCalcSync).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Expressions
{
    public enum GH_ParserTokenClass { Unset, Number, Text, Boolean, Variable, Function, Operator, Bracket, Separator }

    public class GH_ParserSymbol
    {
        public GH_ParserTokenClass m_class;
        public string m_token;
        public GH_ParserSymbol(GH_ParserTokenClass cls, string token) { m_class = cls; m_token = token; }
        public override string ToString() => m_class + ":" + m_token;
    }

    public enum GH_VariantType { Unset, @null, @bool, @int, @double, @complex, @string, point, plane }

    /// <summary>An expression value of one of the variant types.</summary>
    public class GH_Variant
    {
        public GH_Variant() { Type = GH_VariantType.Unset; }
        GH_Variant(GH_VariantType type, object value) { Type = type; Value = value; }
        public GH_VariantType Type { get; }
        public object Value { get; }
        public bool _Bool => Value is bool b && b;

        public static GH_Variant FromObject(object value)
        {
            switch (value)
            {
                case null: return new GH_Variant(GH_VariantType.@null, null);
                case bool b: return new GH_Variant(GH_VariantType.@bool, b);
                case int i: return new GH_Variant(GH_VariantType.@int, i);
                case long l when l >= int.MinValue && l <= int.MaxValue: return new GH_Variant(GH_VariantType.@int, (int)l);
                case double d: return new GH_Variant(GH_VariantType.@double, d);
                case float f: return new GH_Variant(GH_VariantType.@double, (double)f);
                case decimal m: return new GH_Variant(GH_VariantType.@double, (double)m);
                case string s: return new GH_Variant(GH_VariantType.@string, s);
                case Complex c: return new GH_Variant(GH_VariantType.@complex, c);
                case Point3d p: return new GH_Variant(GH_VariantType.point, p);
                case Plane p: return new GH_Variant(GH_VariantType.plane, p);
                default: return null;
            }
        }

        public GH_Variant Duplicate() => new GH_Variant(Type, Value);
        public IGH_Goo ToGoo() => Type == GH_VariantType.Unset || Type == GH_VariantType.@null ? null : GH_Convert.ToGoo(Value);
        public override string ToString() => Value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : Value?.ToString() ?? "";
    }

    public static class GH_ExpressionSyntaxWriter
    {
        /// <summary>The expression as the parser reads it: trimmed, never null.</summary>
        public static string RewriteAll(string expression) => expression?.Trim() ?? "";
    }

    /// <summary>
    /// Evaluation goes through NCalc in this stub, so the accepted operators and functions are
    /// NCalc's after the mapping in ToNCalc. Grasshopper evaluates with its own parser instead.
    /// </summary>
    public class GH_ExpressionParser
    {
        static readonly Regex s_variableName = new Regex("^[A-Za-z][A-Za-z0-9_]*$");
        static readonly Regex s_token = new Regex(
            @"\G\s*(?:(?<num>\d+(?:\.\d+)?(?:[eE][-+]?\d+)?)|(?<text>""(?:[^""]|"""")*"")|(?<name>[A-Za-z_][A-Za-z0-9_]*)|(?<op><=|>=|!=|<>|==|&&|\|\||[-+*/%^=<>!&|])|(?<bracket>[()])|(?<sep>,))");
        readonly Dictionary<string, object> m_variables = new Dictionary<string, object>();
        Queue<GH_ParserSymbol> m_cache;

        public static bool IsValidVariableName(string name) => name != null && s_variableName.IsMatch(name);

        /// <summary>Tokenises the expression into the symbol queue; false when it can't be read.</summary>
        public bool CacheSymbols(string expression)
        {
            m_cache = null;
            var queue = new Queue<GH_ParserSymbol>();
            int pos = 0;
            expression = expression ?? "";
            while (pos < expression.Length && expression.Substring(pos).Trim().Length > 0)
            {
                var m = s_token.Match(expression, pos);
                if (!m.Success) return false;
                pos = m.Index + m.Length;
                if (m.Groups["num"].Success) queue.Enqueue(new GH_ParserSymbol(GH_ParserTokenClass.Number, m.Groups["num"].Value));
                else if (m.Groups["text"].Success) queue.Enqueue(new GH_ParserSymbol(GH_ParserTokenClass.Text, m.Groups["text"].Value));
                else if (m.Groups["bracket"].Success) queue.Enqueue(new GH_ParserSymbol(GH_ParserTokenClass.Bracket, m.Groups["bracket"].Value));
                else if (m.Groups["sep"].Success) queue.Enqueue(new GH_ParserSymbol(GH_ParserTokenClass.Separator, ","));
                else if (m.Groups["op"].Success) queue.Enqueue(new GH_ParserSymbol(GH_ParserTokenClass.Operator, m.Groups["op"].Value));
                else
                {
                    string name = m.Groups["name"].Value, lower = name.ToLowerInvariant();
                    if (lower == "true" || lower == "false") queue.Enqueue(new GH_ParserSymbol(GH_ParserTokenClass.Boolean, lower));
                    else if (lower == "and" || lower == "or" || lower == "not") queue.Enqueue(new GH_ParserSymbol(GH_ParserTokenClass.Operator, lower));
                    else if (expression.Substring(pos).TrimStart().StartsWith("(")) queue.Enqueue(new GH_ParserSymbol(GH_ParserTokenClass.Function, name));
                    else queue.Enqueue(new GH_ParserSymbol(GH_ParserTokenClass.Variable, name));
                }
            }
            if (queue.Count == 0 || new NCalc.Expression(ToNCalc(queue)).HasErrors()) return false;
            m_cache = queue;
            return true;
        }

        public Queue<GH_ParserSymbol> CachedSymbols() => m_cache == null ? null : new Queue<GH_ParserSymbol>(m_cache);

        public void AddVariable(string name, bool value) => m_variables[name] = value;
        public void AddVariable(string name, int value) => m_variables[name] = value;
        public void AddVariable(string name, double value) => m_variables[name] = value;
        public void AddVariable(string name, string value) => m_variables[name] = value;
        public void AddVariable(string name, Point3d value) => m_variables[name] = value;
        public void AddVariable(string name, Plane value) => m_variables[name] = value;
        public void AddVariable(string name, Complex value) => m_variables[name] = value;
        public void ClearVariables() => m_variables.Clear();

        /// <summary>Evaluates the symbols with NCalc; Unset when a variable was never added.</summary>
        public GH_Variant Evaluate(Queue<GH_ParserSymbol> symbols)
        {
            if (symbols == null || symbols.Any(s => s.m_class == GH_ParserTokenClass.Variable && !m_variables.ContainsKey(s.m_token)))
                return new GH_Variant();
            var expression = new NCalc.Expression(ToNCalc(symbols), NCalc.ExpressionOptions.IgnoreCaseAtBuiltInFunctions);
            foreach (var v in m_variables) expression.Parameters[v.Key] = v.Value;
            return GH_Variant.FromObject(expression.Evaluate()) ?? new GH_Variant();
        }

        static string ToNCalc(IEnumerable<GH_ParserSymbol> symbols)
        {
            var sb = new StringBuilder();
            foreach (var s in symbols)
            {
                switch (s.m_class)
                {
                    case GH_ParserTokenClass.Text:
                        sb.Append("'" + s.m_token.Substring(1, s.m_token.Length - 2).Replace("\"\"", "\"").Replace("\\", "\\\\").Replace("'", "\\'") + "'");
                        break;
                    case GH_ParserTokenClass.Variable: sb.Append("[" + s.m_token + "]"); break;
                    case GH_ParserTokenClass.Operator: sb.Append(s.m_token == "<>" ? "!=" : s.m_token == "^" ? "**" : s.m_token); break;
                    default: sb.Append(s.m_token); break;
                }
                sb.Append(' ');
            }
            return sb.ToString();
        }
    }
}
