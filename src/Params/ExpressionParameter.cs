using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

namespace Welredex.Data.Params
{
    /// <summary>
    /// The text parameter that carries an expression over an inkObject's keys.
    /// </summary>
    public class ExpressionParameter : Param_String
    {
        public override Guid ComponentGuid => new Guid("6a2e9d47-31c8-4b7e-8f05-d2c4a9b1e376");

        /// <summary>Only created by Evaluate and Dispatch as their input, so not in the toolbar.</summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
    }
}
