/*
 * Sets or extends an environment variable of the current build process, so later tasks and tools
 * started from that process see the new value.
 */
using System;
using System.Text;
using Microsoft.Build.Framework;

namespace Melvolin.Build.Tasks
{
    public sealed class SetEnvVar : Microsoft.Build.Utilities.Task {
	    [Required]
	    public string Variable { get; set; }

	    public bool Append { get; set; }

        [Required]
	    public string Value { get; set; }

	    public override bool Execute() {
		    if (Variable == null)
			    return false;

		    if (Append) {
			    // Appends with no separator, and an unset variable counts as empty. Example: "a;"
			    // plus "b" gives "a;b".
			    var oldValue = Environment.GetEnvironmentVariable(Variable) ?? "";
			    var sb = new StringBuilder(oldValue);
			    sb.Append(Value);
			    Environment.SetEnvironmentVariable(Variable, sb.ToString());
		    } else {
			    Environment.SetEnvironmentVariable(Variable, Value);
		    }
		    return true;
	    }
    }
}
