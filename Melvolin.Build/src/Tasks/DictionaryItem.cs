/*
 * MSBuild task that checks its paths and then hands the input file, the dictionary file, the
 * script output directory and a GeneratedEnums.cs path to the generator in one call.
 */
using System.IO;
using Microsoft.Build.Framework;
using Melvolin.DictionaryItemEnumGenerator;

namespace Melvolin.Build.Tasks
{
    public sealed class DictionaryItem : Microsoft.Build.Utilities.Task {
        [Required]
		public string ScriptOutputDir { get; set; }

        [Required]
		public string InputFile { get; set; }

        [Required]
        public string CSharpOutputDir { get; set; }

        [Required]
        public string InputDictionaryXMLFile { get; set; }

	    /// <summary>
	    /// Returns false, logging nothing, when the script directory is empty or either input file
	    /// is missing; CSharpOutputDir is not checked and falls back to the working directory when
	    /// null.
	    /// </summary>
	    public override bool Execute()
        {
            if (string.IsNullOrEmpty(ScriptOutputDir))
            {
                return false;
            }
            if (string.IsNullOrEmpty(InputFile) || !File.Exists(InputFile))
            {
                return false;
            }
            if (string.IsNullOrEmpty(InputDictionaryXMLFile) || !File.Exists(InputDictionaryXMLFile))
            {
                return false;
            }

            Generator.Generate(InputFile, InputDictionaryXMLFile, ScriptOutputDir, Path.Combine(CSharpOutputDir ?? ".", "GeneratedEnums.cs"));
	
		    return true;
		}
	}
}
