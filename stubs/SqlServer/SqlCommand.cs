// Stand-in for SQL Server's System.Data.SqlClient (see SqlConnection.cs): runs each command on
// MariaDB. Stored procedures are called by name ("dbo." dropped), their parameters matched by name
// and output parameters read back; T-SQL text is sent as written but for the few SQL Server forms
// the parts use (dbo. prefixes, CONVERT(CHAR(8), x, 112), GETDATE()).
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MySqlConnector;

namespace System.Data.SqlClient
{
    public sealed class SqlCommand : DbCommand
    {
        private static readonly ConcurrentDictionary<string, List<(string Name, string Mode, string Type)>> ProcedureParameters = new();

        public SqlCommand() { }

        public SqlCommand(string commandText, SqlConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public new SqlConnection Connection { get; set; }
        public new SqlParameterCollection Parameters { get; } = new SqlParameterCollection();

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get => Connection; set => Connection = (SqlConnection)value; }
        protected override DbParameterCollection DbParameterCollection => Parameters;
        /// <summary>
        /// The stub keeps this transaction but never hands it to the MariaDB command, whereas
        /// SqlClient runs the command inside the transaction set here.
        /// </summary>
        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// This does nothing in the stub, unlike SqlClient, where Cancel asks the server to stop
        /// the command that is running.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new SqlParameter();

        public new Task<SqlDataReader> ExecuteReaderAsync(CancellationToken cancellationToken) => ExecuteReaderAsync(CommandBehavior.Default, cancellationToken);

        public new async Task<SqlDataReader> ExecuteReaderAsync(CommandBehavior behavior, CancellationToken cancellationToken)
        {
            var (command, outputs) = await BuildAsync(cancellationToken).ConfigureAwait(false);
            // SequentialAccess is dropped here, so rows are always read whole, while SqlClient
            // honours it and streams large columns.
            var reader = await command.ExecuteReaderAsync(behavior & ~CommandBehavior.SequentialAccess, cancellationToken).ConfigureAwait(false);
            return new SqlDataReader(reader, () => ReadOutputs(outputs));
        }

        public new SqlDataReader ExecuteReader() => ExecuteReaderAsync(CancellationToken.None).GetAwaiter().GetResult();

        protected override async Task<DbDataReader> ExecuteDbDataReaderAsync(CommandBehavior behavior, CancellationToken cancellationToken) =>
            await ExecuteReaderAsync(behavior, cancellationToken).ConfigureAwait(false);

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReaderAsync(behavior, CancellationToken.None).GetAwaiter().GetResult();

        public override async Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken)
        {
            var (command, outputs) = await BuildAsync(cancellationToken).ConfigureAwait(false);
            int affected;
            using (command)
            {
                affected = await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
            ReadOutputs(outputs);
            return affected;
        }

        public override int ExecuteNonQuery() => ExecuteNonQueryAsync(CancellationToken.None).GetAwaiter().GetResult();

        public override object ExecuteScalar()
        {
            using (var reader = ExecuteReader())
                return reader.Read() ? reader.GetValue(0) : null;
        }

        private async Task<(MySqlCommand, List<(SqlParameter, string, string)>)> BuildAsync(CancellationToken cancellationToken)
        {
            var connection = Connection?.Inner ?? throw new InvalidOperationException("ExecuteReader: Connection property has not been initialized.");
            var command = new MySqlCommand { Connection = connection, CommandTimeout = CommandTimeout };
            var outputs = new List<(SqlParameter, string, string)>();
            if (CommandType == CommandType.StoredProcedure)
            {
                var name = Regex.Replace(CommandText.Trim(), @"^(\[?dbo\]?\.)", "", RegexOptions.IgnoreCase).Trim('[', ']');
                var arguments = new List<string>();
                var index = 0;
                foreach (var (parameterName, mode, type) in await GetProcedureParametersAsync(connection, name, cancellationToken).ConfigureAwait(false))
                {
                    var given = Parameters.Find(parameterName);
                    if (mode == "IN")
                    {
                        // A procedure parameter the caller did not add is sent as NULL here,
                        // whereas SQL Server would use the procedure's default for it, or fail
                        // when it has none.
                        command.Parameters.AddWithValue("@__p" + index, ToDb(given?.Value));
                        arguments.Add("@__p" + index);
                    }
                    else
                    {
                        // OUT and INOUT parameters travel through session variables, read back afterwards.
                        var variable = "@__o" + index;
                        using (var set = new MySqlCommand($"SET {variable} = @v", connection))
                        {
                            set.Parameters.AddWithValue("@v", mode == "INOUT" ? ToDb(given?.Value) : DBNull.Value);
                            await set.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                        }
                        arguments.Add(variable);
                        if (given != null) outputs.Add((given, variable, type));
                    }
                    index++;
                }
                command.CommandText = $"CALL `{name}`({string.Join(", ", arguments)})";
            }
            else
            {
                command.CommandText = RewriteTSql(CommandText);
                foreach (var parameter in Parameters.Items)
                    command.Parameters.AddWithValue("@" + parameter.BareName, ToDb(parameter.Value));
            }
            return (command, outputs);
        }

        private void ReadOutputs(List<(SqlParameter Parameter, string Variable, string Type)> outputs)
        {
            if (outputs.Count == 0) return;
            using (var select = new MySqlCommand("SELECT " + string.Join(", ", outputs.Select(o => o.Variable)), Connection.Inner))
            using (var reader = select.ExecuteReader())
            {
                reader.Read();
                for (var i = 0; i < outputs.Count; i++)
                    outputs[i].Parameter.SetOutput(reader.GetValue(i), outputs[i].Type);
            }
        }

        private static async Task<List<(string, string, string)>> GetProcedureParametersAsync(MySqlConnection connection, string name, CancellationToken cancellationToken)
        {
            var key = connection.DataSource + "/" + connection.Database + "/" + name.ToUpperInvariant();
            if (ProcedureParameters.TryGetValue(key, out var cached)) return cached;
            var result = new List<(string, string, string)>();
            using (var command = new MySqlCommand(
                @"SELECT PARAMETER_NAME, PARAMETER_MODE, DATA_TYPE FROM information_schema.PARAMETERS
                   WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @name AND ROUTINE_TYPE = 'PROCEDURE'
                     AND PARAMETER_NAME IS NOT NULL ORDER BY ORDINAL_POSITION", connection))
            {
                command.Parameters.AddWithValue("@name", name);
                using (var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                    while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                        result.Add((reader.GetString(0), reader.GetString(1), reader.GetString(2)));
            }
            if (result.Count > 0) ProcedureParameters[key] = result;
            return result;
        }

        internal static string RewriteTSql(string sql)
        {
            sql = Regex.Replace(sql, @"\bdbo\.", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"CONVERT\s*\(\s*CHAR\s*\(\s*8\s*\)\s*,\s*(.+?)\s*,\s*112\s*\)", "DATE_FORMAT($1, '%Y%m%d')", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", "NOW()", RegexOptions.IgnoreCase);
        }

        private static object ToDb(object value)
        {
            if (value == null) return DBNull.Value;
            if (value is Stream stream)
            {
                using (var copy = new MemoryStream())
                {
                    stream.CopyTo(copy);
                    return copy.ToArray();
                }
            }
            return value;
        }
    }
}
