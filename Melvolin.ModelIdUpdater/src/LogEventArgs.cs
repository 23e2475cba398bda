/*
 * Carries one log message with its severity and a package string as event data; severity starts as
 * Warning until a caller sets another.
 */
using System;

namespace Melvolin.ModelIdUpdater
{
    using System.Diagnostics;

    public class LogEventArgs : EventArgs
    {
        #region Constructors

        public LogEventArgs()
        {
            this.EventType = TraceEventType.Warning;
        }

        #endregion
        #region Properties

        public TraceEventType EventType { get; set; }

        public string Message { get; set; }

        public string Package { get; set; }

        #endregion
    }
}
