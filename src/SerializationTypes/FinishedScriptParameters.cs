/*
 * Wraps a list of ComplexTaskParameters under ScriptParameters.
 */
using System.Collections.Generic;
namespace Master.SerializationTypes
{
    public class FinishedScriptParameters
    {
        public List<ComplexTaskParameters> ScriptParameters { get; set; }
    }
}
