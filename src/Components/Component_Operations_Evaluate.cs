/*
 * Evaluates one expression against a single inkObject, using the object's member keys as
 * expression variables, and outputs the result as generic data. SolveInstance rewrites the
 * expression, then takes its parsed symbol queue from m_cache or parses and stores it. It binds
 * each referenced key's value to a new parser according to the value's exact Grasshopper type,
 * then evaluates. An unset result or an exception sets the output to null and adds a runtime
 * message; any other result is converted back to goo.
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
    public class Component_Operations_Evaluate : GH_Component
    {
        /// <summary>
        /// Maps rewritten expression text to its parsed symbol queue. Entries persist for the
        /// component's lifetime and are never removed, so repeated solves with the same expression
        /// skip parsing.
        /// </summary>
        private SortedDictionary<string, Queue<GH_ParserSymbol>> m_cache;

        protected override Bitmap Icon
        {
            get { return Resources.data_evaluate; }
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.tertiary; }
        }
        public override Guid ComponentGuid
        {
            // Grasshopper uses this Guid to recognise the component in saved documents, so it must
            // not change.
            get { return new Guid("b6dae79b-afaa-4eb5-8c30-5e4b0e753068"); }
        }

        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor that matches this pattern.
        /// </summary>
        public Component_Operations_Evaluate()
            : base("\t\tEvaluate", "Evaluate", "Evaluate an expression with the named keys of the inkObject as expression variables.",
                                            Constants.uiCategory, Constants.uiSubcategory)
        {
            m_cache = new SortedDictionary<string, Queue<GH_ParserSymbol>>();
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Both inputs use item access, so each SolveInstance call pairs one expression with
            // one inkObject, and Grasshopper iterates over lists or trees of them.
            ExpressionParameter expr = new ExpressionParameter();
            pManager.AddParameter(expr, "Expression", "F", "Expression to evaluate", GH_ParamAccess.item);
            pManager.AddParameter(new Param_InkObject(), Welredex.Data.Params.Constants.InkObject.name, Welredex.Data.Params.Constants.InkObject.nickname,
                Welredex.Data.Params.Constants.InkObject.description, GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Generic output, since the type of the result depends on the expression and on the
            // bound values.
            pManager.AddGenericParameter("r", "Result", "Expression result", GH_ParamAccess.item);
        }

        /// <summary>
        /// The empty override skips the base BeforeSolveInstance, and m_cache is kept across
        /// solutions.
        /// </summary>
        protected override void BeforeSolveInstance()
        {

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

            // igg starts as a new instance and is replaced by GetData when input 1 supplies an
            // object.
            GH_InkObject igg = new GH_InkObject();
            DA.GetData(1, ref igg);

            InkObject ig = igg.Value;
            String expression = input_expr;
            GH_Document doc = base.OnPingDocument();

            List<String> idsFound = new List<string>();
            // Rewriting happens before the cache lookup, so the cache key is the rewritten text.
            // An empty expression skips evaluation and leaves the output unassigned.
            expression = GH_ExpressionSyntaxWriter.RewriteAll(expression);
            if (expression.Length > 0)
            {
                // A fresh parser for each solve holds only the variables bound for this object.
                GH_ExpressionParser parser = doc.CreateExpressionParser();

                Queue<GH_ParserSymbol> queue;
                // A cache hit reuses the stored queue; on a miss the expression is parsed and
                // cached. If parsing fails, the method returns without setting the output or
                // adding a message.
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
                    // Only tokens classed as variables are collected; these are the names looked
                    // up as keys in the object's MemberDict.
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
                        // Names that are not keys of this object are not bound; any resulting
                        // unset value or exception from Evaluate is handled below.
                        if (ig.MemberDict.ContainsKey(id))
                        {
                            string variableNameForExpression = GH_Convert.ToVariableName(id);

                            //
                            // Determine the input type and pass the data to the expression engine
                            //
                            IGH_Goo o = ig.MemberDict[id];
                            // Matching is on the exact runtime type, so only the listed goo
                            // classes themselves are converted; a null value is bound as a null
                            // string.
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
                                // Unsupported types produce a warning and are still bound, as a
                                // null string, so the name exists for the parser.
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Can't perform expression on type '" + o_type.ToString() + "'");
                            parser.AddVariable(variableNameForExpression, null as string);
                            }



                        }

                    }

                    // Evaluates the cached queue using the variables bound on this parser.
                    GH_Variant result = parser.Evaluate(queue);

                    // Unset means no value was produced. The output is set to null, and the
                    // warning lists the object's key names converted to variable names.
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

                        DA.SetData(0, null);
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, String.Format("Expression failed to return a value for: {0}", String.Join(", ", ins.ToArray())));
                    }
                    else
                    {
                        // ToGoo wraps the variant result back into Grasshopper data for the
                        // generic output.
                        DA.SetData(0, result.ToGoo());
                    }
                    
                }
                catch (Exception e)
                {
                    // Any exception during binding or evaluation sets the output to null and
                    // reports the object's key names with the exception message as an error.
                    List<String> ins = new List<String>();
                    foreach (KeyValuePair<string, IGH_Goo> kvp in ig.MemberDict)
                    {
                        if (ig.MemberDict.ContainsKey(kvp.Key))
                        {
                            string variableName = GH_Convert.ToVariableName(kvp.Key);
                            ins.Add(GH_Convert.ToVariableName(variableName));
                        }
                        
                    }

                    DA.SetData(0, null);
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, String.Format("Expression generated an error for ({0}): {1}", String.Join(", ", ins.ToArray()), e.Message));
                }


                
            }
        }

        protected override string HtmlHelp_Source()
        {
            // The help page is built from name, description, generated parameter help and the
            // plugin website constant.
            return new Welredex_HtmlFormatter(this, Name, Description,
                    GenerateParameterHelp(), Constants.website).HtmlFormat();
        }
    }
}
