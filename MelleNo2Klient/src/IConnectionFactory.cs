/*
 * Declares one async factory method returning an open SqlConnection.
 */
using System.Data.SqlClient;

namespace MelleNo2Klient
{
    public interface IConnectionFactory
    {
        Task<SqlConnection> CreateConnectionAsync(CancellationToken cancellationToken);
    }
}
