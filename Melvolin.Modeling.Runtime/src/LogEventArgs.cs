/*
 * Carries one log message and its trace severity, as the templating host raises them.
 */
using System;
using System.Diagnostics;

namespace Melvolin.Modeling.TextTemplating
{
    public class LogEventArgs : EventArgs
    {
        #region Properties

        public TraceEventType Type { get; set; }

        public string Message { get; set; }

        #endregion
    }
}
