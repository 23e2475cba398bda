// Stand-in of SQL Server, not the real client: no SQL Server runs on these machines. The server named
// by Data Source is a folder on this machine; each database is a file in it (see Smo.cs).
using System;
using System.Data.Common;
using System.IO;

namespace System.Data.SqlClient
{
    public sealed class SqlConnectionStringBuilder : DbConnectionStringBuilder
    {
        public SqlConnectionStringBuilder()
        {
        }

        public SqlConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string DataSource { get => Get("Data Source"); set => this["Data Source"] = value; }

        public string UserID { get => Get("User ID"); set => this["User ID"] = value; }

        public string Password { get => Get("Password"); set => this["Password"] = value; }

        public bool IntegratedSecurity { get => Get("Integrated Security") == "True"; set => this["Integrated Security"] = value.ToString(); }

        private string Get(string keyword) => TryGetValue(keyword, out var value) ? (string)value : null;
    }

    public sealed class SqlConnection
    {
        public SqlConnection(string connectionString)
        {
            DataSource = new SqlConnectionStringBuilder(connectionString).DataSource;
        }

        public string DataSource { get; }

        public void Open()
        {
            if (string.IsNullOrEmpty(DataSource) || !Directory.Exists(DataSource))
                throw new InvalidOperationException("The server was not found or was not accessible: " + DataSource);
        }
    }
}
