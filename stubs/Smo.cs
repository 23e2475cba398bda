// Stand-in of SQL Server's management objects, not the real SMO: no SQL Server runs on these machines.
// The server is the folder named by the connection's Data Source; each database is a file <name>.sql in it,
// created with its name and collation, to which ExecuteNonQuery appends each script and which Drop deletes.
using System.Data.SqlClient;
using System.IO;
using Microsoft.SqlServer.Management.Common;

namespace Microsoft.SqlServer.Management.Common
{
    public sealed class ServerConnection
    {
        public ServerConnection(SqlConnection connection)
        {
            Connection = connection;
        }

        public SqlConnection Connection { get; }
    }
}

namespace Microsoft.SqlServer.Management.Smo
{
    public sealed class Server
    {
        public Server(ServerConnection connection)
        {
            Folder = connection.Connection.DataSource;
            Databases = new DatabaseCollection(this);
        }

        public string Folder { get; }

        public DatabaseCollection Databases { get; }

        public void KillAllProcesses(string databaseName)
        {
        }
    }

    public sealed class DatabaseCollection
    {
        private readonly Server _server;

        internal DatabaseCollection(Server server)
        {
            _server = server;
        }

        public Database this[string name]
        {
            get
            {
                var database = new Database(_server, name);
                return File.Exists(database.FilePath) ? database : null;
            }
        }
    }

    public sealed class Database
    {
        public Database(Server server, string name)
        {
            FilePath = Path.Combine(server.Folder, name + ".sql");
            Name = name;
        }

        public string Name { get; }

        public string Collation { get; set; }

        internal string FilePath { get; }

        public void Create()
        {
            File.WriteAllText(FilePath, "-- CREATE DATABASE [" + Name + "] COLLATE " + Collation + "\n");
        }

        public void Drop()
        {
            File.Delete(FilePath);
        }

        public void ExecuteNonQuery(string sqlCommand)
        {
            File.AppendAllText(FilePath, sqlCommand + "\nGO\n");
        }
    }
}
