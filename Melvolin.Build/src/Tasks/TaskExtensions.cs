/*
 * Logging helpers for MSBuild tasks. They write through the task's Log helper when the task has a
 * host object or build engine, and otherwise send the same message to a shared TraceSource. The
 * MSBuild path strips carriage returns from the format string. The trace path passes the message
 * unchanged and substitutes an empty argument array when args is null.
 */
using System;
using System.Diagnostics;
using Microsoft.Build.Utilities;

namespace Melvolin.Build.Tasks
{
    internal static class TaskExtensions {
	    /// <summary>
	    /// Created with SourceLevels.Off, so at its default level every fallback event is filtered
	    /// out.
	    /// </summary>
	    private static readonly TraceSource _trace = new TraceSource("TaskLog", SourceLevels.Off);

	    /// <summary>
	    /// True when any host object or build-engine interface is set; a task constructed in code
	    /// and never given an engine fails this check.
	    /// </summary>
	    private static bool CheckLog(Task task) {
		    return task.HostObject != null ||
			    task.BuildEngine != null ||
			    task.BuildEngine2 != null ||
			    task.BuildEngine3 != null ||
			    task.BuildEngine4 != null;
	    }

	    /// <summary>
	    /// Uses High importance; the fallback traces the message as a Warning event.
	    /// </summary>
	    public static void LogHigh(this Task task, string message, params object[] args) {
		    if (task == null) throw new ArgumentNullException("task");
		    if (message == null) throw new ArgumentNullException("message");
		    if (CheckLog(task)) {
			    task.Log.LogMessage(Microsoft.Build.Framework.MessageImportance.High, message.Replace("\r", ""), args);
		    } else {
			    _trace.TraceEvent(TraceEventType.Warning, 0, message, args ?? new object[0]);
		    }
	    }

	    public static void LogInfo(this Task task, string message, params object[] args) {
		    if (task == null) throw new ArgumentNullException("task");
		    if (message == null) throw new ArgumentNullException("message");
		    if (CheckLog(task)) {
			    task.Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Normal, message.Replace("\r", ""), args);
		    } else {
			    _trace.TraceEvent(TraceEventType.Information, 0, message, args ?? new object[0]);
		    }
	    }

	    public static void LogWarning(this Task task, string message, params object[] args) {
		    if (task == null) throw new ArgumentNullException("task");
		    if (message == null) throw new ArgumentNullException("message");
		    if (CheckLog(task)) {
			    task.Log.LogWarning(message.Replace("\r", ""), args);
		    } else {
			    _trace.TraceEvent(TraceEventType.Warning, 0, message, args ?? new object[0]);
		    }
	    }

	    public static void LogError(this Task task, string message, params object[] args) {
		    if (task == null) throw new ArgumentNullException("task");
		    if (message == null) throw new ArgumentNullException("message");
		    if (CheckLog(task)) {
			    task.Log.LogError(message.Replace("\r", ""), args);
		    } else {
			    _trace.TraceEvent(TraceEventType.Error, 0, message, args ?? new object[0]);
		    }
	    }

	    /// <summary>
	    /// Logs the full exception text, stack trace included, as the message.
	    /// </summary>
	    public static void LogError(this Task task, Exception exception) {
		    if (task == null) throw new ArgumentNullException("task");
		    if (exception == null) throw new ArgumentNullException("exception");

		    LogError(task, exception.ToString());
	    }
    }
}
