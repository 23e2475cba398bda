/*
 * Runs an Updater on the path given as the first argument, or Model.xml when none is given, and
 * writes each log event it raises to Trace by severity.
 */
using System;

namespace Melvolin.ModelIdUpdater
{
    using System.Diagnostics;

    internal static class Program
    {
        #region Methods

        public static void Main(string[] args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            var updater = new Updater();
            // Subscribed before UpdateIds runs, because events raised before subscription never
            // reach this handler.
            updater.LogMessageHandler += (sender, e) =>
            {
                if (e == null || string.IsNullOrWhiteSpace(e.Message))
                {
                    return;
                }

                switch (e.EventType)
                {
                    case TraceEventType.Error:
                        Trace.TraceError(e.Message);
                        break;
                    case TraceEventType.Warning:
                        Trace.TraceWarning(e.Message);
                        break;
                    // Every severity other than Error or Warning, for example Verbose or Critical,
                    // is written as information.
                    default:
                        Trace.TraceInformation(e.Message);
                        break;
                }
            };
            updater.UpdateIds(args.Length > 0 ? args[0] : "Model.xml");
        }

        #endregion
    }
}
