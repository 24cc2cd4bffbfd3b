// Stand-in for SQL Server's System.Data.SqlClient: no SQL Server can be had here, so every call is
// handed to MariaDB through MySqlConnector. Only the members the parts call are here.
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using MySqlConnector;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : DbConnection
    {
        private string connectionString;

        public SqlConnection() { }

        public SqlConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        internal MySqlConnection Inner { get; private set; }

        public override string ConnectionString
        {
            get => connectionString;
            // Setting the string disposes the old MariaDB connection and makes a new, closed one
            // even while open, whereas SqlClient throws when the connection is open.
            set
            {
                connectionString = value;
                Inner?.Dispose();
                Inner = new MySqlConnection(ToMariaDb(value));
            }
        }

        /// <summary>
        /// Turns a SQL Server connection string into a MariaDB one: Data Source/Server as host,
        /// "host,port", "host\instance" or "."; Initial Catalog; User ID; Password.
        /// </summary>
        internal static string ToMariaDb(string sqlServer)
        {
            var source = new DbConnectionStringBuilder { ConnectionString = sqlServer ?? string.Empty };
            var target = new MySqlConnectionStringBuilder { GuidFormat = MySqlGuidFormat.None, AllowUserVariables = true };
            string Get(params string[] keys)
            {
                foreach (var key in keys)
                    if (source.TryGetValue(key, out var v) && v != null) return v.ToString();
                return null;
            }
            var server = (Get("Data Source", "Server", "Address", "Addr") ?? "localhost").Trim();
            if (server.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase)) server = server.Substring(4);
            var comma = server.IndexOf(',');
            if (comma >= 0)
            {
                target.Port = uint.Parse(server.Substring(comma + 1).Trim());
                server = server.Substring(0, comma).Trim();
            }
            var slash = server.IndexOf('\\');
            if (slash >= 0) server = server.Substring(0, slash);
            if (server == "." || server == "" || server.Equals("(local)", StringComparison.OrdinalIgnoreCase)) server = "localhost";
            target.Server = server;
            var database = Get("Initial Catalog", "Database");
            if (database != null) target.Database = database;
            var user = Get("User ID", "UID", "User");
            if (user != null) target.UserID = user;
            var password = Get("Password", "PWD");
            if (password != null) target.Password = password;
            var timeout = Get("Connect Timeout", "Connection Timeout", "Timeout");
            if (timeout != null) target.ConnectionTimeout = uint.Parse(timeout);
            return target.ConnectionString;
        }

        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;

        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Open() => Inner.Open();
        public override Task OpenAsync(CancellationToken cancellationToken) => Inner.OpenAsync(cancellationToken);
        public override void Close() => Inner.Close();

        public new SqlCommand CreateCommand() => new SqlCommand { Connection = this };
        protected override DbCommand CreateDbCommand() => CreateCommand();

        /// <summary>
        /// Transactions always throw NotSupportedException in this stub, whereas SqlClient's
        /// BeginTransaction starts one on the server.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner?.Dispose();
            base.Dispose(disposing);
        }
    }
}
