/*
 * Runs a T4 template embedded in this assembly over a set of input files and writes the generated
 * text, UTF-8 encoded, to an output path. The template text is read from a manifest resource. The
 * inputs are checked and turned into full paths, then handed to the engine through a host that
 * also carries the log handler. Any failure during processing or writing is reported through the
 * log event and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.VisualStudio.TextTemplating;
using Melvolin.Modeling.TextTemplating;

namespace Melvolin.Modeling.Runtime
{
    public class Generator
    {
        #region Events

        public event EventHandler<LogEventArgs> LogMessageHandler;

        #endregion

        #region Methods

        public void Run(string output, string[] inputs)
        {
            StringBuilder template;
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Melvolin.Modeling.Runtime.Model.t4"))
            {
                Debug.Assert(stream != null, "stream != null");
                using (var reader = new StreamReader(stream))
                    template = new StringBuilder(reader.ReadToEnd());
            }

            var sourceFiles = new List<string>();
            Debug.Assert(inputs != null, "inputs != null");
            // Null or empty entries are skipped without error, but one missing file aborts the run
            // before the template is processed.
            foreach (var input in inputs.Where(input => !string.IsNullOrEmpty(input)))
            {
                if (!File.Exists(input))
                    throw new ArgumentException("One of the files was not found (" + input + ")!", "inputs");
                sourceFiles.Add(Path.GetFullPath(input));
            }

            var engine = new Engine();
            var host = new TextTemplatingEngineHost
            {
                TemplateFile = @"..\..\Model.t4",
                SourceFiles = sourceFiles
            };
            // This copies the subscribers attached at this moment; handlers added to the generator
            // later will not receive messages raised by the host.
            if (LogMessageHandler != null)
                host.LogMessageHandler += LogMessageHandler;
            Debug.Assert(output != null, "output != null");
            try
            {
                // ProcessTemplate runs before WriteAllText opens the file, so a template failure
                // leaves any existing output untouched.
                File.WriteAllText(output, engine.ProcessTemplate(template.ToString(), host), Encoding.UTF8);
            }
            catch (Exception exception)
            {
                if (LogMessageHandler != null)
                    LogMessageHandler(this, new LogEventArgs {Type = TraceEventType.Error, Message = exception.ToString()});
                // The bare throw keeps the original stack trace after the error has been logged.
                throw;
            }
        }

        #endregion
    }
}
