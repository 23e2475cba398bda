/*
 * Rewrites every .cs file directly inside three directories, removing all carriage-return bytes so
 * Windows line endings become bare line feeds.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Melvolin.Build.Tasks
{
    public sealed class UnixLineEnding : Microsoft.Build.Utilities.Task
    {
        [Microsoft.Build.Framework.Required]
        public string DataAccessorsPath { get; set; }

        [Microsoft.Build.Framework.Required]
        public string EntitiesPath { get; set; }

        [Microsoft.Build.Framework.Required]
        public string InterfacesPath { get; set; }

        /// <summary>
        /// Returns false without touching any file when a path is empty or a directory is missing;
        /// otherwise it processes every collected file and returns true.
        /// </summary>
        public override bool Execute()
        {
            if (!string.IsNullOrEmpty(DataAccessorsPath) && !string.IsNullOrEmpty(EntitiesPath) &&
                !string.IsNullOrEmpty(InterfacesPath))
            {
                if (Directory.Exists(DataAccessorsPath) && Directory.Exists(EntitiesPath) &&
                    Directory.Exists(InterfacesPath))
                {
                    // Only top-level files are included; subdirectories are not searched.
                    var sourcecodeFiles = Directory.GetFiles(DataAccessorsPath, "*.cs").ToList();

                    sourcecodeFiles.AddRange(Directory.GetFiles(EntitiesPath, "*.cs"));

                    sourcecodeFiles.AddRange(Directory.GetFiles(InterfacesPath, "*.cs"));

                    foreach (var sourcecodeFile in sourcecodeFiles)
                    {
                        var srcFile = File.ReadAllBytes(sourcecodeFile);

                        // Works on raw bytes, so no text encoding is applied and a byte-order mark
                        // is kept. Every CR byte is removed, not only those followed by LF.
                        var dstFile = System.Array.FindAll(srcFile, c => c != '\r');

                        File.WriteAllBytes(sourcecodeFile, dstFile);
                    }

                    return true;
                }
            }

            return false;
        }

    }
}
