/*
 * Runs the model ID updater on Input and forwards its log events to MSBuild as errors, warnings or
 * informational messages by event type.
 */
using System.Linq;
using Microsoft.Build.Framework;

namespace Melvolin.Build.Tasks
{
    public sealed class UpdateIds : Microsoft.Build.Utilities.Task {
	    [Required]
	    public string Input { get; set; }
		
	    public ITaskItem[] Packages { get; set; }

        public override bool Execute() {
		    var updater = new ModelIdUpdater.Updater();
		    updater.LogMessageHandler += (sender, e) =>
		    {
			    // Messages that are null or only whitespace are dropped.
			    if (e == null || string.IsNullOrWhiteSpace(e.Message)) {
				    return;
			    }

			    // When Packages is non-empty, an event naming a package is shown only if some item
			    // spec matches it, ignoring case; events without a package always pass.
			    if (Packages != null && Packages.Length > 0 && !string.IsNullOrWhiteSpace(e.Package)
				    && !Packages.Any(p => string.Equals(p.ItemSpec, e.Package, System.StringComparison.OrdinalIgnoreCase))) {
					return;
				}

				switch (e.EventType) {
					case System.Diagnostics.TraceEventType.Error:
						this.LogError(e.Message);
						break;
					case System.Diagnostics.TraceEventType.Warning:
						this.LogWarning(e.Message);
						break;
					default:
						this.LogInfo(e.Message);
						break;
				}
		    };

		    updater.UpdateIds(Input);
		    return true;
	    }
    }
}
