/*
 * Creates a SQL Server database and builds its schema by running SQL script files in a fixed
 * order, then records migration names in VersionInfo. Execute calls CreateDatabase, which picks
 * the target name and either returns false for an existing database or creates it, dropping an
 * existing ManualDbName copy first; only on success does CreatingDatabaseSchema run. Every script
 * goes through ExecuteScript against the database named by CreatedDbName over one lazily opened
 * connection held in DbServer, so CreateDatabase must set CreatedDbName before any script runs.
 * Script failures surface as exceptions, which Execute turns into logged errors and a false
 * result.
 */
using Microsoft.Build.Framework;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;


namespace Melvolin.Build.Tasks
{
    public class MssqlDBCreate : Microsoft.Build.Utilities.Task
    {
        [Required]
        public string ServerName { get; set; }

        [Required]
        public string DbName { get; set; }

        [Required]
        public string UserName { get; set; }

        [Required]
        public string Password { get; set; }

        [Required]
        public string MssqlScriptDir { get; set; }

        /// <summary>
        /// Full connection string. When empty, DbServer builds one from ServerName, UserName and
        /// Password with SQL authentication and stores it back here; when supplied, CreateDatabase
        /// targets DbName and never drops it.
        /// </summary>
        public string DbConnection { get; set; }

        /// <summary>
        /// Suffix for a disposable database: when set and DbConnection is empty, the target becomes
        /// DbName, an underscore and this value, and an existing one is dropped and recreated.
        /// </summary>
        public string ManualDbName { get; set; }

        const string FunctionsDirectoryName = @"dbo/Functions";

        const string StoredProceduresDirectoryName = @"dbo/Stored procedures";

        const string DevStoredProceduresDirectoryName = @"dev";

        /// <summary>
        /// Resolved relative to MssqlScriptDir, so migrations are looked up two levels above the
        /// script folder; VersionInfoInsert reads this folder and its Archive subfolder.
        /// </summary>
        const string MigrationDirectoryName = @"../../Migrations";
        Server dbServer = null;

        /// <summary>
        /// Opens the connection on first access and reuses the cached SMO Server on every later
        /// call. An empty DbConnection is filled in from the credentials here, which is why
        /// CreateDatabase inspects DbConnection before touching this property.
        /// </summary>
        public Server DbServer
        {
            get
            {
                if (dbServer == null)
                {
                    var connectionString = DbConnection;

                    if (string.IsNullOrEmpty(connectionString))
                    {
                        var connectionStringBuilder = new
                            SqlConnectionStringBuilder
                        {
                            IntegratedSecurity = false,
                            UserID = UserName,
                            Password = Password,
                            DataSource = ServerName
                        };
                        DbConnection = connectionStringBuilder.ToString();
                    }

                    var connection = new SqlConnection(DbConnection);
                    var logConnectionStringBuilder = new SqlConnectionStringBuilder(DbConnection);
                    // Only the logged copy loses the Password key; the connection itself is opened
                    // with the full string.
                    logConnectionStringBuilder.Remove("Password");
                    LogMessage("ConnectionString: " + logConnectionStringBuilder);
                    connection.Open();
                    dbServer = new Server(new ServerConnection(connection));
                }
                return dbServer;
            }
        }

        /// <summary>
        /// Set by CreateDatabase and read by every script execution and by VersionInfoInsert to
        /// select the database.
        /// </summary>
        string CreatedDbName { get; set; }

        public override bool Execute()
        {
            try
            {
                // False means the database already existed, and the schema step is skipped so
                // scripts are not rerun on it.
                bool success = CreateDatabase();

                if (success == true)
                {
                    CreatingDatabaseSchema();
                }
            }
            catch (Exception ex)
            {
                // Without a build engine, as when the task is run directly, the exception is
                // dropped and nothing is logged.
                if (BuildEngine != null)
                {
                    Log.LogErrorFromException(ex);
                }
            }

            // Success is judged only by whether any error reached the log, including one from the
            // exception caught above.
            return Log.HasLoggedErrors == false;
        }

        bool CreateDatabase()
        {
            // The branch depends on DbConnection as supplied, before the DbServer getter can fill
            // it in. Example: DbName "App" with ManualDbName "t1" and no connection string targets
            // "App_t1".
            if (!string.IsNullOrEmpty(DbConnection))
            {
                CreatedDbName = DbName;
                if (DbServer.Databases[CreatedDbName] != null)
                {
                    LogMessage(CreatedDbName + " database exists!");
                    return false;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(ManualDbName))
                {
                    CreatedDbName = DbName;
                    if (DbServer.Databases[CreatedDbName] != null)
                    {
                        LogMessage(CreatedDbName + " database exists!");
                        return false;
                    }
                }
                else
                {
                    CreatedDbName = DbName + "_" + ManualDbName;

                    if (DbServer.Databases[CreatedDbName] != null)
                    {
                        LogMessage("Dropping existing " + CreatedDbName + " on " + ServerName + " ...");
                        // Open sessions are ended first, since SQL Server refuses to drop a
                        // database that is in use.
                        DbServer.KillAllProcesses(CreatedDbName);
                        DbServer.Databases[CreatedDbName].Drop();
                    }
                }
            }

            LogMessage("Creating " + CreatedDbName + " on " + ServerName + " ...");

            // The case- and accent-insensitive Hungarian collation applies to the whole new
            // database.
            Database database = new Database(DbServer, CreatedDbName) { Collation = "Hungarian_CI_AI" };
            database.Create();

            LogMessage("Done.");
            return true;
        }

        /// <summary>
        /// Order: schemas, table creation, alterations, comments, indexes, triggers, data, test
        /// data; each group runs its base file and then its suffixed variants, in whatever order
        /// Directory.GetFiles returns them, with no sorting. Dev and global procedures follow, then
        /// views and audit-log scripts, functions, stored procedures and finally the VersionInfo
        /// rows. Absent files simply contribute nothing to the list.
        /// </summary>
        void CreatingDatabaseSchema()
        {
            List<string> scriptList = new List<string>();
            scriptList.AddRange(Directory.GetFiles(MssqlScriptDir, "create.schemas.sql", SearchOption.TopDirectoryOnly).ToList());
            scriptList.AddRange(Directory.GetFiles(MssqlScriptDir, "create.schemas.*.sql", SearchOption.TopDirectoryOnly).ToList());
            scriptList.AddRange(Directory.GetFiles(MssqlScriptDir, "create.tables.sql", SearchOption.TopDirectoryOnly).ToList());
            scriptList.AddRange(Directory.GetFiles(MssqlScriptDir, "create.tables.*.sql", SearchOption.TopDirectoryOnly).ToList());
            scriptList.AddRange(Directory.GetFiles(MssqlScriptDir, "alter.tables.sql", SearchOption.TopDirectoryOnly).ToList());
            scriptList.AddRange(Directory.GetFiles(MssqlScriptDir, "alter.tables.*.sql", SearchOption.TopDirectoryOnly).ToList());
            scriptList.AddRange(Directory.GetFiles(MssqlScriptDir, "create.comments.sql", SearchOption.TopDirectoryOnly).ToList());
            scriptList.AddRange(Directory.GetFiles(MssqlScriptDir, "create.comments.*.sql", SearchOption.TopDirectoryOnly).ToList());
            scriptList.AddRange(Directory.GetFiles(MssqlScriptDir, "create.indexes.sql", SearchOption.TopDirectoryOnly).ToList());
            scriptList.AddRange(Directory.GetFiles(MssqlScriptDir, "create.indexes.*.sql", SearchOption.TopDirectoryOnly).ToList());
            scriptList.AddRange(Directory.GetFiles(MssqlScriptDir, "create.triggers.sql", SearchOption.TopDirectoryOnly).ToList());
            scriptList.AddRange(Directory.GetFiles(MssqlScriptDir, "create.triggers.*.sql", SearchOption.TopDirectoryOnly).ToList());
            scriptList.AddRange(Directory.GetFiles(MssqlScriptDir, "create.data.sql", SearchOption.TopDirectoryOnly).ToList());
            scriptList.AddRange(Directory.GetFiles(MssqlScriptDir, "create.data.*.sql", SearchOption.TopDirectoryOnly).ToList());
            scriptList.AddRange(Directory.GetFiles(MssqlScriptDir, "create.testdata.sql", SearchOption.TopDirectoryOnly).ToList());
            scriptList.AddRange(Directory.GetFiles(MssqlScriptDir, "create.testdata.*.sql", SearchOption.TopDirectoryOnly).ToList());
            ExecuteSqlScripts(scriptList);

            CreateDevStoredProcedures();
            CreateGlobalStoredProcedures();


            // Views and audit-log scripts run only after the dev and global procedures have been
            // created.
            scriptList = new List<string>();

            scriptList.AddRange(Directory.GetFiles(MssqlScriptDir, "create.views.sql", SearchOption.TopDirectoryOnly).ToList());
            scriptList.AddRange(Directory.GetFiles(MssqlScriptDir, "create.views.*.sql", SearchOption.TopDirectoryOnly).ToList());
            scriptList.AddRange(Directory.GetFiles(MssqlScriptDir, "create.auditlog.sql", SearchOption.TopDirectoryOnly).ToList());
            scriptList.AddRange(Directory.GetFiles(MssqlScriptDir, "create.auditlog.*.sql", SearchOption.TopDirectoryOnly).ToList());
            ExecuteSqlScripts(scriptList);

            CreateFunctions();
            CreateStoredProcedures();

            VersionInfoInsert();
        }

        /// <summary>
        /// Fills VersionInfo with one row per migration source file whose name starts with "20",
        /// archived ones first. The version is the first 14 characters and the description starts
        /// at the 16th, so fourteen digits, an underscore and AddUsers yield Description
        /// 'AddUsers'. Names shorter than 15 characters make Substring throw.
        /// </summary>
        void VersionInfoInsert()
        {
            var insertBaseScript = "";
            LogMessage("Populate VersionInfo");
            var migrationRecords = Directory.GetFiles(Path.Combine(MssqlScriptDir, MigrationDirectoryName, "Archive"), "20*.cs", SearchOption.TopDirectoryOnly).Select(d => Path.GetFileNameWithoutExtension(d)).ToList();
            migrationRecords.AddRange(Directory.GetFiles(Path.Combine(MssqlScriptDir, MigrationDirectoryName), "20*.cs", SearchOption.TopDirectoryOnly).Select(d => Path.GetFileNameWithoutExtension(d)).ToList());
            
            var rowCounter = 0;

            foreach (var migration in migrationRecords)
            {
                // A zero counter starts a new statement, replacing the text of the batch already
                // sent. Example: 1203 files go out as inserts of 500, 500 and 203 rows, the last
                // one after the loop.
                if (rowCounter++ == 0)
                {
                    insertBaseScript = "INSERT INTO VersionInfo (Version, AppliedOn, Description) VALUES\n";
                    // Single quotes are doubled so each description stays a valid SQL string
                    // literal.
                    insertBaseScript += "   (" + migration.Substring(0, 14) + ", GETDATE(), '" + migration.Substring(15).Replace("'", "''") + "')\n";
                }
                else
                {
                    insertBaseScript += "  ,(" + migration.Substring(0, 14) + ", GETDATE(), '" + migration.Substring(15).Replace("'", "''") + "')\n";
                }

                // 500 rows keeps each VALUES list under SQL Server's limit of 1000 row
                // constructors per INSERT.
                if (rowCounter == 500)
                {
                    rowCounter = 0;

                    try
                    {
                        var db = DbServer.Databases[CreatedDbName];
                        db.ExecuteNonQuery(insertBaseScript);
                    }
                    catch (Exception ex)
                    {
                        LogMessage("Hiba az SQL script futtatása közben: Populate VersionInfo, hibaüzenet: " + ex.Message);
                        throw new Exception("Hiba az SQL script futtatása közben: Populate VersionInfo, hibaüzenet: " + ex.Message);
                    }
                }
            }

            // Sends the leftover partial batch; with an exact multiple of 500 the counter is zero
            // and nothing remains.
            if (rowCounter > 0)
            {
                DbServer.Databases[CreatedDbName].ExecuteNonQuery(insertBaseScript);
            }
        }

        /// <summary>
        /// Runs the scripts in list order and stops at the first failure by rethrowing with the
        /// script path, so later scripts in the list never run.
        /// </summary>
        private void ExecuteSqlScripts(List<string> scriptList)
        {
            bool foundError = false;

            foreach (string script in scriptList)
            {
                try
                {
                    string scriptName = Path.GetFileName(script);
                    LogMessage("Executing script " + scriptName + " ...");
                    ExecuteScript(script);
                }
                catch (Exception ex)
                {
                    LogMessage("Hiba az SQL script futtatása közben: " + script + ", hibaüzenet: " + ex.Message);
                    throw new Exception("Hiba az SQL script futtatása közben: " + script + ", hibaüzenet: " + ex.Message);
                }
            }

            if (foundError == true)
            {
                throw new Exception("Hibás SQL script!");
            }
        }

        /// <summary>
        /// Runs every sp_Global_*.sql file in the top folder. Unlike ExecuteSqlScripts it keeps
        /// going after a failure and logs each one, then throws once at the end.
        /// </summary>
        void CreateGlobalStoredProcedures()
        {
            LogMessage("Creating global stored procedures ...");
            bool foundError = false;

            string[] globalStoredProceduresFiles = Directory.GetFiles(MssqlScriptDir, "sp_Global_*.sql", SearchOption.TopDirectoryOnly);

            foreach (var latestStoredProcedureFile in globalStoredProceduresFiles)
            {
                try
                {
                    ExecuteScript(latestStoredProcedureFile);
                }
                catch (Exception ex)
                {
                    LogMessage("Hibás tárolt eljárás: " + latestStoredProcedureFile + ", hibaüzenet: " + ex.Message);
                    foundError = true;
                }
            }

            if (foundError == true)
            {
                throw new Exception("Hibás tárolt eljárások!");
            }

            LogMessage("Done.");
        }

        /// <summary>
        /// Same collect-then-throw handling as CreateGlobalStoredProcedures, applied to all .sql
        /// files in the stored-procedure folder and its subfolders.
        /// </summary>
        void CreateStoredProcedures()
        {
            LogMessage("Creating stored procedures ...");
            bool foundError = false;

            var storedProceduresPath = Path.Combine(MssqlScriptDir, StoredProceduresDirectoryName);
            string[] storedProceduresFiles = Directory.GetFiles(storedProceduresPath, "*.sql", SearchOption.AllDirectories);

            foreach (var latestStoredProcedureFile in storedProceduresFiles)
            {
                try
                {
                    ExecuteScript(latestStoredProcedureFile);
                }
                catch (Exception ex)
                {
                    LogMessage("Hibás tárolt eljárás: " + latestStoredProcedureFile + ", hibaüzenet: " + ex.Message);
                    foundError = true;
                }
            }

            if (foundError == true)
            {
                throw new Exception("Hibás tárolt eljárások!");
            }

            LogMessage("Done.");
        }

        /// <summary>
        /// Runs before the global procedures and the views. It uses the same collect-then-throw
        /// handling, applied to the dev folder and its subfolders.
        /// </summary>
        void CreateDevStoredProcedures()
        {
            LogMessage("Creating dev schema stored procedures and functions ...");
            bool foundError = false;

            var devStoredProceduresPath = Path.Combine(MssqlScriptDir, DevStoredProceduresDirectoryName);
            string[] storedProceduresFiles = Directory.GetFiles(devStoredProceduresPath, "*.sql", SearchOption.AllDirectories);

            foreach (var latestStoredProcedureFile in storedProceduresFiles)
            {
                try
                {
                    ExecuteScript(latestStoredProcedureFile);
                }
                catch (Exception ex)
                {
                    LogMessage("Hibás tárolt eljárás: " + latestStoredProcedureFile + ", hibaüzenet: " + ex.Message);
                    foundError = true;
                }
            }

            if (foundError == true)
            {
                throw new Exception("Hibás tárolt eljárások!");
            }

            LogMessage("Done.");
        }

        /// <summary>
        /// Files named in FunctionOrder.txt, one relative path per line, run first in that order.
        /// Then every .sql file under the functions folder runs as well, listed ones included.
        /// Errors from both passes are collected and raised together. A missing FunctionOrder.txt
        /// throws before any function runs.
        /// </summary>
        void CreateFunctions()
        {
            LogMessage("Creating functions ...");
            bool foundError = false;

            var functionsPath = Path.Combine(MssqlScriptDir, FunctionsDirectoryName);

            string latestSortedFunctionsFile;
            using (StreamReader sr = new StreamReader(Path.Combine(functionsPath, "FunctionOrder.txt"), System.Text.Encoding.UTF8))
            {
                while ((latestSortedFunctionsFile = sr.ReadLine()) != null)
                {
                    try
                    {
                        LogMessage("Creating sorted functions ... " + latestSortedFunctionsFile);
                        ExecuteScript(Path.Combine(functionsPath, latestSortedFunctionsFile));
                    }
                    catch (Exception ex)
                    {
                        LogMessage("Hibás függvény: " + latestSortedFunctionsFile + ", hibaüzenet: " + ex.Message);
                        foundError = true;
                    }
                }
            }

            string[] functionsFiles = Directory.GetFiles(functionsPath, "*.sql", SearchOption.AllDirectories);

            foreach (var latestFunctionFile in functionsFiles)
            {
                try
                {
                    ExecuteScript(latestFunctionFile);
                }
                catch (Exception ex)
                {
                    LogMessage("Hibás függvény: " + latestFunctionFile + ", hibaüzenet: " + ex.Message);
                    foundError = true;
                }
            }


            if (foundError == true)
            {
                throw new Exception("Hibás függvények!");
            }

            LogMessage("Done.");
        }

        /// <summary>
        /// Reads the whole file as UTF-8 and sends it as one command to the database named by
        /// CreatedDbName over the shared DbServer connection.
        /// </summary>
        private void ExecuteScript(string scriptPath)
        {
            string script;
            using (StreamReader sr = new StreamReader(scriptPath, System.Text.Encoding.UTF8))
            {
                script = sr.ReadToEnd();
            }

            var db = DbServer.Databases[CreatedDbName];
            db.ExecuteNonQuery(script);
        }
        
        /// <summary>
        /// High importance makes progress appear even at low verbosity; when no build engine is
        /// attached, messages are silently dropped.
        /// </summary>
        void LogMessage(string message)
        {
            LogMessage(MessageImportance.High, message);
        }

        void LogMessage(MessageImportance importance, string message)
        {
            if (BuildEngine != null)
            {
                Log.LogMessage(importance, message);
            }
        }
    }
}
