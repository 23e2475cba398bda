/*
 * Runs the dictionary-item task directly, without MSBuild, using input and output paths fixed
 * under one local Git folder, and ignores the task's boolean result.
 */
using Melvolin.Build.Tasks;

namespace Melvolin.Build
{
    internal static class Program
    {
        public static void Main()
        {
            var gitFolder = @"c:\Git";

            var task = new DictionaryItem()
            {
                InputFile = gitFolder + @"\Kreta.DataAccess.Migrations\DBScripts\DictionaryItems.txt",
                InputDictionaryXMLFile = gitFolder + @"\GeneratedDictionaryItems.kres",
                ScriptOutputDir = gitFolder + @"\Kreta.DataAccess.Migrations\DBScripts\Database\dev\",
                CSharpOutputDir = gitFolder + @"\Kreta.Enums\"
            };

            task.Execute();
        }
    }
}
