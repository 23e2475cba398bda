/*
 * Hosts the text templating engine inside this process. Includes resolve against the template's
 * folder, assembly references against loaded assemblies and two known folders, and compiler errors
 * come back as LogMessageHandler events. Host options and parameter values are empty, output
 * extension and encoding are ignored, and any custom directive processor is refused. TemplateFile
 * should be set before processing, because ResolvePath takes its folder.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.VisualStudio.TextTemplating;

namespace Melvolin.Modeling.TextTemplating
{
    public class TextTemplatingEngineHost : ITextTemplatingEngineHost
    {
        #region Events

        public event EventHandler<LogEventArgs> LogMessageHandler;

        #endregion
        #region Properties

        public string TemplateFile { get; set; }

        /// <summary>
        /// The model files the template reads: first the model document, then the package documents.
        /// </summary>
        public IList<string> SourceFiles { get; set; }

        /// <summary>
        /// The engine's own assembly and the runtime assemblies that System.Xml.Linq forwards its types to.
        /// </summary>
        public IList<string> StandardAssemblyReferences => new[] { typeof(ITextTemplatingEngineHost), typeof(XmlReader), typeof(XDocument) }.Select(t => t.Assembly.Location).ToList();

        public IList<string> StandardImports => new[] { "System" };

        #endregion
        #region ITextTemplatingEngineHost Implementation

        public object GetHostOption(string optionName)
        {
            return null;
        }

        public bool LoadIncludeText(string requestFileName, out string content, out string location)
        {
            // The resolved location is reported even when the file is missing; then content is
            // empty and false tells the engine the include failed.
            location = ResolvePath(requestFileName);
            var exists = File.Exists(location);
            content = exists ? File.ReadAllText(location) : "";
            return exists;
        }

        public void LogErrors(CompilerErrorCollection errors)
        {
            // Each compiler error or warning becomes one event with matching severity; without
            // subscribers they are dropped.
            foreach (CompilerError error in errors)
            {
                LogMessageHandler?.Invoke(this, new LogEventArgs
                {
                    Type = error.IsWarning ? TraceEventType.Warning : TraceEventType.Error,
                    Message = error.ToString()
                });
            }
        }

        public AppDomain ProvideTemplatingAppDomain(string content)
        {
            return AppDomain.CurrentDomain;
        }

        /// <summary>
        /// Finds a referenced assembly among the loaded ones, then beside this assembly, then in the runtime's folder.
        /// </summary>
        public string ResolveAssemblyReference(string assemblyReference)
        {
            if (Path.IsPathRooted(assemblyReference))
                return assemblyReference;

            // Matches by simple name, skipping dynamic assemblies and falling through when a
            // loaded one has no file location.
            var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.GetName().Name == assemblyReference);
            if (loaded != null && !string.IsNullOrEmpty(loaded.Location))
                return loaded.Location;

            // Probes "<name>.dll" beside this host's assembly, then beside the core library; when
            // neither exists the reference is returned unchanged for the engine to handle.
            return new[] { typeof(TextTemplatingEngineHost).Assembly.Location, typeof(object).Assembly.Location }
                .Select(location => Path.Combine(Path.GetDirectoryName(location), assemblyReference + ".dll"))
                .FirstOrDefault(File.Exists) ?? assemblyReference;
        }

        public Type ResolveDirectiveProcessor(string processorName)
        {
            throw new NotSupportedException("Unknown directive processor: " + processorName);
        }

        public string ResolveParameterValue(string directiveId, string processorName, string parameterName)
        {
            return "";
        }

        public string ResolvePath(string path)
        {
            // With TemplateFile "t/Model.tt", "inc.ttinclude" becomes "t/inc.ttinclude"; a null
            // TemplateFile leaves paths relative to the current directory, and a rooted path is
            // returned as given.
            return Path.Combine(Path.GetDirectoryName(TemplateFile) ?? "", path);
        }

        public void SetFileExtension(string extension)
        {
        }

        public void SetOutputEncoding(Encoding encoding, bool fromOutputDirective)
        {
        }

        #endregion
    }
}
