/*
 * Console entry point: with at least four arguments it passes the first four, in order, to
 * GenerateConsole; otherwise it prints usage text.
 */
using System;

namespace Melvolin.DictionaryItemEnumGenerator
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            try
            {
                // With too few arguments, only usage is printed and the exit code stays 0.
                if (args == null || args.Length < 4) Usage();
                else
                {
                    Generator.GenerateConsole(args[0], args[1], args[2], args[3]);

                    Console.WriteLine("Done.");
                }
            }
            catch (Exception ex)
            {
                // ToString prints the exception type, message and stack trace, and the exit code
                // is set to 1 instead of letting the exception end the process.
                Console.WriteLine(ex.ToString());
                Environment.ExitCode = 1;
            }
        }

        private static void Usage()
        {
            Console.WriteLine("Usage:");
            Console.WriteLine("DictionaryItemGenerator.exe DBConnectionString OutputFileName InputFileName");
            Console.WriteLine();
            Console.WriteLine("Parameter DBConnectionstring");
            Console.WriteLine("Parameter OutputFileName");
            Console.WriteLine("Parameter InputFileName");
        }
    }
}
