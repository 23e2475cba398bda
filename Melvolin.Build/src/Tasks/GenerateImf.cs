/*
 * Runs the modeling generator over the item specs of Inputs to produce Output, relaying each
 * generator log message to MSBuild as an error, warning or informational message according to its
 * trace event type.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Build.Framework;
using Melvolin.Modeling.Runtime;

namespace Melvolin.Build.Tasks
{
    public sealed class GenerateImf : Microsoft.Build.Utilities.Task {
	    [Required]
	    public ITaskItem[] Inputs { get; set; }

        [Required]
	    public string Output { get; set; }

	    /// <summary>
	    /// Returns false only for missing parameters; once Run returns, the result is true whatever
	    /// messages were logged.
	    /// </summary>
	    public override bool Execute() {
		    if (string.IsNullOrEmpty(Output))
			    return false;
		    if (Inputs == null)
			    return false;

		    var generator = new Generator();
		    generator.LogMessageHandler += (sender, args) => {
			    switch (args.Type) {
			    case TraceEventType.Error:
				    this.LogError("GenerateImf: {0}", args.Message);
				    break;
			    case TraceEventType.Warning:
				    this.LogWarning("GenerateImf: {0}", args.Message);
				    break;
			    default:
				    this.LogInfo("GenerateImf: {0}", args.Message);
				    break;
			    }
		    };

		    generator.Run(Output, Inputs.Select(i => i.ItemSpec).ToArray());
		    return true;
	    }
    }
}
