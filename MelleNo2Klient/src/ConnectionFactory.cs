/*
 * Opens a new SQL Server connection on each call, using a connection string stored at
 * construction. The caller gets the connection already open and is responsible for disposing it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Data.SqlClient;

namespace MelleNo2Klient
{
    public class ConnectionFactory : IConnectionFactory
    {
        private readonly string _connectionString;

        /// <summary>
        /// The string is not checked here; DefaultMellenoServiceFactory rejects a null or empty
        /// string before calling this constructor.
        /// </summary>
        internal ConnectionFactory(string connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task<SqlConnection> CreateConnectionAsync(CancellationToken cancellationToken)
        {
            var connection = new SqlConnection(_connectionString);
            try
            {
                // ConfigureAwait(false) lets the rest of the method run off the caller's
                // synchronization context.
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                // A connection that failed to open is never handed to the caller, so it is
                // released here.
                connection.Dispose();
                throw;
            }
            return connection;
        }
    }
}
