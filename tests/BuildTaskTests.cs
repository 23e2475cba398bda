/*
 * Runs each build task directly with a recording build engine, feeding it inputs written into
 * fresh temporary folders and checking both the files it writes and what it logs. Several tests
 * borrow fixtures from the generator, updater and provider tests, so changes to those fixtures
 * show up here too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Melvolin.Build.Tasks;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Xunit;

namespace Melvolin.Tests
{
    public class BuildTaskTests
    {
        /// <summary>
        /// Collects error, warning and message texts so tests can assert on what a task logged;
        /// nested project builds always report failure.
        /// </summary>
        private sealed class BuildEngine : IBuildEngine
        {
            public List<string> Warnings { get; } = new List<string>();
            public List<string> Errors { get; } = new List<string>();
            public List<string> Messages { get; } = new List<string>();
            public bool ContinueOnError => false;
            public int LineNumberOfTaskNode => 0;
            public int ColumnNumberOfTaskNode => 0;
            public string ProjectFileOfTaskNode => "test.proj";
            public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs) => false;
            public void LogCustomEvent(CustomBuildEventArgs e) { }
            public void LogErrorEvent(BuildErrorEventArgs e) => Errors.Add(e.Message);
            public void LogMessageEvent(BuildMessageEventArgs e) => Messages.Add(e.Message);
            public void LogWarningEvent(BuildWarningEventArgs e) => Warnings.Add(e.Message);
        }

        /// <summary>
        /// A GUID-named folder per call keeps tests from seeing each other's files; the folders are
        /// not removed.
        /// </summary>
        private static string NewFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Creates missing parent folders first, so nested script paths can be written in one call.
        /// </summary>
        private static void Write(string path, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
        }

        /// <summary>
        /// After a successful run, pointing InputFile at a missing file must make Execute return
        /// false rather than throw.
        /// </summary>
        [Fact]
        public void DictionaryItemWritesScriptsAndEnums()
        {
            var dir = DictionaryItemGeneratorTests.WriteInputs(NewFolder(), "Nem;T_NEM;false;Core\n");
            var task = new DictionaryItem { InputFile = Path.Combine(dir, "DictionaryItems.txt"), InputDictionaryXMLFile = Path.Combine(dir, "GeneratedDictionaryItems.kres"), ScriptOutputDir = Path.Combine(dir, "dev"), CSharpOutputDir = Path.Combine(dir, "Kreta.Enums") };

            Assert.True(task.Execute());
            Assert.Contains("INSERT INTO T_NEM", File.ReadAllText(Path.Combine(dir, "dev", "Nem.sql")));
            Assert.Contains("Ferfi = 10", File.ReadAllText(Path.Combine(dir, "Kreta.Enums", "GeneratedEnums.cs")));

            task.InputFile = Path.Combine(dir, "Missing.txt");
            Assert.False(task.Execute());
        }

        /// <summary>
        /// Both runs get a fresh copy of the package with four ids removed. Filtering on Core
        /// yields no warnings, while "sales" yields one warning per new id in the Sales package, so
        /// the filter must ignore case.
        /// </summary>
        [Fact]
        public void UpdateIdsLogsOnlyTheGivenPackages()
        {
            var other = new BuildEngine();
            new UpdateIds { BuildEngine = other, Input = ModelIdUpdaterTests.PackageWithoutIds(), Packages = new ITaskItem[] { new TaskItem("Core") } }.Execute();
            var sales = new BuildEngine();
            new UpdateIds { BuildEngine = sales, Input = ModelIdUpdaterTests.PackageWithoutIds(), Packages = new ITaskItem[] { new TaskItem("sales") } }.Execute();

            Assert.Empty(other.Warnings);
            Assert.Equal(4, sales.Warnings.Count);
        }

        /// <summary>
        /// Inputs go model document first, then package; the class names must appear in this order
        /// in the output.
        /// </summary>
        [Fact]
        public void GenerateImfWritesTheModel()
        {
            var output = Path.Combine(NewFolder(), "Model.deb.imf");
            var engine = new BuildEngine();
            var task = new GenerateImf { BuildEngine = engine, Output = output, Inputs = new ITaskItem[] { new TaskItem(XmiModelProviderTests.DataFile("Model.xml")), new TaskItem(XmiModelProviderTests.DataFile("Package.xml")) } };

            Assert.True(task.Execute());
            Assert.Empty(engine.Errors);
            Assert.Equal(new[] { "Entity", "Order", "OrderItem" }, XElement.Load(output).Descendants("Class").Select(c => (string)c.Attribute("Name")));
        }

        /// <summary>
        /// Builds a script tree with a file in each place the task reads, including
        /// FunctionOrder.txt and two migration files, one archived; the server is a temporary
        /// folder where the database's script ends up as &lt;DbName&gt;.sql.
        /// </summary>
        [Fact]
        public void MssqlDBCreateRunsTheScriptsInOrder()
        {
            var root = NewFolder();
            var scripts = Path.Combine(root, "DBScripts", "Database");
            Write(Path.Combine(scripts, "create.tables.sql"), "table");
            Write(Path.Combine(scripts, "create.schemas.sql"), "schema");
            Write(Path.Combine(scripts, "create.views.sql"), "view");
            Write(Path.Combine(scripts, "sp_Global_Log.sql"), "global");
            Write(Path.Combine(scripts, "dev", "Nem.sql"), "dev");
            Write(Path.Combine(scripts, "dbo", "Functions", "FunctionOrder.txt"), "fn_B.sql\n");
            Write(Path.Combine(scripts, "dbo", "Functions", "fn_B.sql"), "function");
            Write(Path.Combine(scripts, "dbo", "Stored procedures", "sp_A.sql"), "procedure");
            Write(Path.Combine(root, "Migrations", "Archive", "20200101000000_Init.cs"), "");
            Write(Path.Combine(root, "Migrations", "20210101000000_Add'Col.cs"), "");
            var server = NewFolder();
            var engine = new BuildEngine();
            var task = new MssqlDBCreate { BuildEngine = engine, ServerName = server, DbName = "Kreta", UserName = "sa", Password = "secret", MssqlScriptDir = scripts };

            Assert.True(task.Execute());
            Assert.Empty(engine.Errors);
            // The password must never reach logged messages.
            Assert.DoesNotContain(engine.Messages, m => m.Contains("secret"));
            var database = File.ReadAllText(Path.Combine(server, "Kreta.sql"));
            // Each marker must be present and the positions must rise: collation first, then
            // schemas, tables, dev data, the global procedure, views, functions, stored procedures
            // and finally the VersionInfo rows.
            var order = new[] { "Hungarian_CI_AI", "schema", "table", "dev", "global", "view", "function", "procedure", "INSERT INTO VersionInfo" }.Select(s => database.IndexOf(s, StringComparison.Ordinal)).ToList();
            Assert.DoesNotContain(-1, order);
            Assert.Equal(order.OrderBy(i => i), order);
            // Each migration file becomes one VersionInfo row, archived ones included: the number
            // before the underscore is the version, and the rest is the description with its quote
            // doubled, ordered by version.
            Assert.EndsWith("(20200101000000, GETDATE(), 'Init')\n  ,(20210101000000, GETDATE(), 'Add''Col')\n\nGO\n", database);

            // Running again against the existing database must produce the identical script, not a
            // second copy appended.
            var again = new MssqlDBCreate { BuildEngine = engine, ServerName = server, DbName = "Kreta", UserName = "sa", Password = "secret", MssqlScriptDir = scripts };
            Assert.True(again.Execute());
            Assert.Equal(database, File.ReadAllText(Path.Combine(server, "Kreta.sql")));
        }

        [Fact]
        public void SetEnvVarSetsAndAppends()
        {
            // A unique name keeps this process-level variable from clashing with other runs.
            var variable = "MELVOLIN_" + Guid.NewGuid().ToString("N");

            Assert.True(new SetEnvVar { Variable = variable, Value = "a" }.Execute());
            // With Append the value is added to the current one, giving a;b.
            Assert.True(new SetEnvVar { Variable = variable, Value = ";b", Append = true }.Execute());
            Assert.Equal("a;b", Environment.GetEnvironmentVariable(variable));
        }

        [Fact]
        public void UnixLineEndingStripsCarriageReturns()
        {
            // Three folders because the task cleans each of its three paths; every one must lose
            // its carriage returns.
            var folders = new[] { NewFolder(), NewFolder(), NewFolder() };
            foreach (var folder in folders)
                Write(Path.Combine(folder, "A.cs"), "class A\r\n{\r\n}\r\n");

            Assert.True(new UnixLineEnding { DataAccessorsPath = folders[0], EntitiesPath = folders[1], InterfacesPath = folders[2] }.Execute());
            Assert.All(folders, folder => Assert.Equal("class A\n{\n}\n", File.ReadAllText(Path.Combine(folder, "A.cs"))));
        }
    }
}
