/*
 * Command-line entry point that keeps only the arguments naming existing files, falling back to
 * Model.xml when none do. It runs the generator with its messages routed to a trace source and
 * writes Model.deb.imf beside the first file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Melvolin.Modeling.TextTemplating;

namespace Melvolin.Modeling.Runtime
{
    internal static class Program
    {
        /// <summary>
        /// Only events at Error level or above pass this source's filter.
        /// </summary>
        private static readonly TraceSource _trace = new TraceSource("Generator", SourceLevels.Error);

        public static void Main(string[] args)
        {
            if (args == null)
                throw new ArgumentNullException("args");

            var files = args.Where(arg => File.Exists(arg)).Select(arg => Path.GetFullPath(arg)).ToList();
            // The fallback is not checked here; if Model.xml is absent, Run throws an
            // ArgumentException.
            if (files.Count == 0)
                files.Add("Model.xml");

            Console.WriteLine("Started.");
            var generator = new Generator();
            generator.LogMessageHandler += (sender, eventArgs) => _trace.TraceEvent(eventArgs.Type, 0, eventArgs.Message);
            // For the relative fallback "Model.xml", GetDirectoryName returns "", so the output
            // goes to the working directory.
            generator.Run(Path.Combine(Path.GetDirectoryName(files[0]) ?? "", "Model.deb.imf"), files.ToArray());
            Console.WriteLine("Finished.");
        }
    }
}
