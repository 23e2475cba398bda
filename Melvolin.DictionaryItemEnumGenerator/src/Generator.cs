/*
 * Reads a semicolon-separated list of dictionary item groups and a dictionary XML file, hands both
 * to DictionaryItemGroupUtils, and writes database scripts and C# output from them. Two entry
 * points run this same pipeline: Generate requires all four paths, while GenerateConsole fills in
 * default paths for empty arguments and checks that the list file exists first. In both, the calls
 * run in a fixed order: both inputs are loaded, then the groups are loaded into the utility, then
 * scripts are generated, then C# is saved. Any exception during that pipeline is rethrown as an
 * ArgumentException that carries only the original message.
 */
using System;
using System.IO;

namespace Melvolin.DictionaryItemEnumGenerator
{
    public static class Generator
    {
        public static void Generate(string inputFileName, string InputDictionaryXMLFile, string ScriptOutputDir, string csharpOutput)
        {
            // Empty strings are rejected the same way as null, and all four checks run before any
            // file is opened.
            if (string.IsNullOrEmpty(ScriptOutputDir)) throw new ArgumentNullException(nameof(ScriptOutputDir));
            if (string.IsNullOrEmpty(inputFileName)) throw new ArgumentNullException(nameof(inputFileName));
            if (string.IsNullOrEmpty(csharpOutput)) throw new ArgumentNullException(nameof(csharpOutput));
            if (string.IsNullOrEmpty(InputDictionaryXMLFile)) throw new ArgumentNullException(nameof(InputDictionaryXMLFile));

            try
            {
                var inputCollection = new InputDataCollection();
                inputCollection.Load(inputFileName);

                var dictCollection = new GeneratedDictionaryInputDataCollection();
                dictCollection.Load(InputDictionaryXMLFile);

                var generator = new DictionaryItemGroupUtils();

                // The XML collection contributes only its DictionaryItemGroups list, which is
                // combined with the rows read from the text file.
                generator.Load(inputCollection, dictCollection.DictionaryItemGroups);
                generator.GenerateDBScripts(ScriptOutputDir);
                generator.SaveCSharp(csharpOutput);
            }
            catch (Exception ex)
            {
                // Wrapping discards the original exception type and stack trace, so callers see
                // only the message text.
                throw new ArgumentException(ex.Message);
            }
        }

        //<summary> Konzol verzió </summary>
        internal static void GenerateConsole(string inputFileName, string InputDictionaryXMLFile, string ScriptOutputDir, string csharpOutput)
        {
            // Each empty argument is replaced on its own by a fixed default, so a caller can
            // override any subset of the four paths.
            if (string.IsNullOrEmpty(inputFileName)) inputFileName = "g:\\Kreta\\Main\\DBScripts\\DictionaryItems.txt";
            if (string.IsNullOrEmpty(InputDictionaryXMLFile)) InputDictionaryXMLFile = "g:\\Kreta\\Main\\GeneratedDictionaryItems.kres";
            if (string.IsNullOrEmpty(ScriptOutputDir)) ScriptOutputDir = "g:\\Kreta\\Main\\DBScripts\\Mssql\\";
            if (string.IsNullOrEmpty(csharpOutput)) csharpOutput = "g:\\Kreta\\Main\\Kreta.Enums\\";

            var inputFile = new FileInfo(inputFileName);
            Console.WriteLine("InputFileName: " + inputFile.FullName);
            Console.WriteLine("Exists: " + inputFile.Exists);
            Console.WriteLine();

            // Only the list file is checked here; a missing dictionary file surfaces as an
            // exception from Load inside the try block. Environment.Exit ends the process with
            // code 1, so nothing below runs in that case.
            if (!inputFile.Exists)
            {
                Console.WriteLine("Input File does Not Exists");
                Console.WriteLine("Exit Code is 1");
                Environment.ExitCode = 1;
                Environment.Exit(Environment.ExitCode);
            }

            try
            {
                var inputCollection = new InputDataCollection();
                inputCollection.Load(inputFileName);

                var dictCollection = new GeneratedDictionaryInputDataCollection();
                dictCollection.Load(InputDictionaryXMLFile);

                var generator = new DictionaryItemGroupUtils();

                generator.Load(inputCollection, dictCollection.DictionaryItemGroups);
                generator.GenerateDBScripts(ScriptOutputDir);
                generator.SaveCSharp(csharpOutput);
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }
    }
}
