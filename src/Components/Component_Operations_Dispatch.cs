/*
 * Splits a list of inkObjects into two outputs by evaluating one boolean expression per object,
 * with the object's member keys supplied as expression variables. SolveInstance first rewrites the
 * expression. It then reuses the parsed symbol queue from m_cache, which persists across
 * solutions, or parses the expression and stores the result there. Next it binds each referenced
 * key's value to a fresh parser according to its exact Grasshopper type, and evaluates. A true
 * result sends the object to output A; a false result, an unset result or an evaluation error
 * sends it to output B, the last two with a runtime message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Welredex.Data.GUI;
using Welredex.Data.Params;
using Welredex.Data.Properties;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Types;

namespace Welredex.Data.Components
{
    /// <summary>
    /// Inherits from GH_Component abstract class.
    /// </summary>
    public class Component_Operations_Dispatch : GH_Component
    {
        /// <summary>
        /// Maps a rewritten expression string to its parsed symbol queue, so each distinct
        /// expression is tokenised once for the component's lifetime. Entries are added but never
        /// removed, and the same queue instance is passed to every later evaluation of that
        /// expression.
        /// </summary>
        private SortedDictionary<string, Queue<GH_ParserSymbol>> m_cache;

        protected override Bitmap Icon
        {
            get { return Resources.data_filter; }
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.tertiary; }
        }
        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component in saved documents by this Guid, so changing it
            // breaks the link with existing definitions that use it.
            get { return new Guid("569837e0-6648-4cf2-99ad-20ff39360412"); }
        }

        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor that matches this pattern.
        /// </summary>
        public Component_Operations_Dispatch()
            : base("\t\tDispatch", "Dispatch", "Dispatch inkObjects in a list into two target lists, based on a boolean expression with the inkObject's key names.",
                                            Constants.uiCategory, Constants.uiSubcategory)
        {
            m_cache = new SortedDictionary<string, Queue<GH_ParserSymbol>>();
        }

        protected override void BeforeSolveInstance()
        {

            // Adds nothing beyond the base behaviour; m_cache is not reset here, so parsed
            // expressions carry over from one solution to the next.
            base.BeforeSolveInstance();
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Input 0 takes a single expression with item access and input 1 the whole inkObject
            // list, so within one solve the same expression is applied to every object;
            // SolveInstance reads them by these indices.
            ExpressionParameter expr = new ExpressionParameter();
            pManager.AddParameter(expr, "Expression", "F", "Expression against which to filter. The expression's result must be of type boolean.", GH_ParamAccess.item);
            pManager.AddParameter(new Param_InkObject(), Welredex.Data.Params.Constants.InkObject.name, Welredex.Data.Params.Constants.InkObject.nickname,
                Welredex.Data.Params.Constants.InkObject.description, GH_ParamAccess.list);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output index 0 (A) receives objects whose result is true and index 1 (B) everything
            // else; the SetDataList calls at the end of SolveInstance depend on this order.
            pManager.AddParameter(new Param_InkObject(), "A", "A", "Dispatch target for True values", GH_ParamAccess.list);
            pManager.AddParameter(new Param_InkObject(), "B", "B", "Dispatch target for False values", GH_ParamAccess.list);
        }


        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">
        /// The DA object is used to retrieve from inputs and store in outputs.
        /// </param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            String input_expr = null;

            DA.GetData(0, ref input_expr);

            List<GH_InkObject> igs = new List<GH_InkObject>();
            DA.GetDataList(1, igs);

            List<GH_InkObject> whenTrue = new List<GH_InkObject>();
            List<GH_InkObject> whenFalse = new List<GH_InkObject>();

            String expression = input_expr;
            GH_Document doc = base.OnPingDocument();

            // The rewritten text, not the raw input, is what gets parsed and used as the cache
            // key, so inputs that rewrite to the same text share one cache entry.
            expression = GH_ExpressionSyntaxWriter.RewriteAll(expression);

            // Objects are visited in input order, and every object that completes evaluation lands
            // in exactly one list, so A and B each keep the relative input order. With an empty
            // expression the body is skipped and both outputs come out empty.
            foreach (GH_InkObject igg in igs)
            {
                InkObject ig = igg.Value;
                List<String> idsFound = new List<string>();
                if (expression.Length > 0)
                {
                    // A new parser is created per object, so variables bound for one object are
                    // not left on the parser used for the next.
                    GH_ExpressionParser parser = doc.CreateExpressionParser();

                    Queue<GH_ParserSymbol> queue;
                    // A cache hit skips parsing; on a miss CacheSymbols parses the text and the
                    // resulting queue is stored. If parsing fails, SolveInstance returns at once
                    // and neither output is assigned for this solve.
                    if (m_cache.ContainsKey(expression))
                    {
                        queue = m_cache[expression];
                    }
                    else if (parser.CacheSymbols(expression))
                    {
                        queue = parser.CachedSymbols();
                        m_cache.Add(expression, queue);
                    }else
                    {
                        return;
                    }

                    // identify the variables used in the expression
                    foreach (GH_ParserSymbol symbol in queue)
                    {
                        // Only tokens classified as variables are collected; these names are then
                        // looked up as keys in the current object's MemberDict.
                        if (symbol.m_class == GH_ParserTokenClass.Variable)
                        {
                            idsFound.Add(symbol.m_token);
                        }
                    }

                    if (queue == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Parser symbol queue could not be constructed");
                        return;
                    }

                    try
                    {
                        foreach (String id in idsFound)
                        {
                            // Names that are not keys of this object are not bound at all, and the
                            // outcome then depends on how Evaluate treats the unknown name; both
                            // an unset result and an exception are routed to output B below.
                            if (ig.MemberDict.ContainsKey(id))
                            {
                                string variableNameForExpression = GH_Convert.ToVariableName(id);

                                //
                                // Determine the input type and pass the data to the expression engine
                                //
                                IGH_Goo o = ig.MemberDict[id];
                                // The branch is chosen on the exact runtime type, so a subclass of
                                // one of the listed goo types does not match and falls through to
                                // the warning branch. A null value is bound as a null string so
                                // the name still exists for the parser.
                                System.Type o_type = o?.GetType();
                                if (o == null)
                                {
                                    parser.AddVariable(variableNameForExpression, null as string);
                                }
                                else if (o_type == typeof(GH_Boolean))
                                {
                                    bool val;
                                    o.CastTo(out val);
                                    parser.AddVariable(variableNameForExpression, val);
                                }
                                else if (o_type == typeof(GH_Integer))
                                {
                                    int val;
                                    o.CastTo(out val);
                                    parser.AddVariable(variableNameForExpression, val);
                                }
                                else if (o_type == typeof(GH_Number))
                                {
                                    double val;
                                    o.CastTo(out val);
                                    parser.AddVariable(variableNameForExpression, val);
                                }
                                else if (o_type == typeof(GH_String))
                                {
                                    string val;
                                    o.CastTo(out val);
                                    parser.AddVariable(variableNameForExpression, val);
                                }
                                else if (o_type == typeof(GH_Point))
                                {
                                    Rhino.Geometry.Point3d val;
                                    o.CastTo(out val);
                                    parser.AddVariable(variableNameForExpression, val);
                                }
                                else if (o_type == typeof(GH_Plane))
                                {
                                    Rhino.Geometry.Plane val;
                                    o.CastTo(out val);
                                    parser.AddVariable(variableNameForExpression, val);
                                }
                                else if (o_type == typeof(GH_ComplexNumber))
                                {
                                    Grasshopper.Kernel.Types.Complex val;
                                    o.CastTo(out val);
                                    parser.AddVariable(variableNameForExpression, val);
                                }
                                else
                                {
                                    // An unsupported type raises a warning but is still bound, as
                                    // a null string, instead of being skipped.
                                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Can't perform expression on type '" + o_type.ToString() + "'");
                                    parser.AddVariable(variableNameForExpression, null as string);
                                }



                            }

                        }

                        // Evaluates the shared cached queue against the variables bound on this
                        // object's parser.
                        GH_Variant result = parser.Evaluate(queue);
                        // Unset means the expression produced no value. The object goes to B, and
                        // the warning lists this object's key names converted to variable names,
                        // to help locate the failing record.
                        if (result.Type == GH_VariantType.Unset)
                        {
                            List<String> ins = new List<String>();
                            foreach (KeyValuePair<string, IGH_Goo> kvp in ig.MemberDict)
                            {
                                if (ig.MemberDict.ContainsKey(kvp.Key))
                                {
                                    string variableName = GH_Convert.ToVariableName(kvp.Key);
                                    ins.Add(GH_Convert.ToVariableName(variableName));
                                }

                            }

                            whenFalse.Add(igg);
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, String.Format("Expression failed to return a value for: {0}", String.Join(", ", ins.ToArray())));
                        }
                        else
                        {
                            // Any set result is read through _Bool; only a true value routes the
                            // object to A.
                            if (result._Bool)
                            {
                                whenTrue.Add(igg);
                            }
                            else
                            {
                                whenFalse.Add(igg);
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        // Exceptions from binding or evaluation are caught per object, so one bad
                        // record goes to B with an error message while the loop continues with the
                        // rest.
                        List<String> ins = new List<String>();
                        foreach (KeyValuePair<string, IGH_Goo> kvp in ig.MemberDict)
                        {
                            if (ig.MemberDict.ContainsKey(kvp.Key))
                            {
                                string variableName = GH_Convert.ToVariableName(kvp.Key);
                                ins.Add(GH_Convert.ToVariableName(variableName));
                            }
                            
                        }

                        whenFalse.Add(igg);
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, String.Format("Expression generated an error for ({0}): {1}", String.Join(", ", ins.ToArray()), e.Message));
                    }



                }

            }

            // Both lists are set even when empty; e.g. three objects evaluating to true, false,
            // true give A = {first, third} and B = {second}.
            DA.SetDataList(0, whenTrue);
            DA.SetDataList(1, whenFalse);
        }

        protected override string HtmlHelp_Source()
        {
            // The help page is built from the component's name, description, generated parameter
            // help and the plugin website constant.
            return new Welredex_HtmlFormatter(this, Name, Description,
                    GenerateParameterHelp(), Constants.website).HtmlFormat();
        }
    }
}
