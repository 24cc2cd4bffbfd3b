/*
 * Adds CloseAsync and FlushAsync as extension methods that do their work synchronously.
 */
using System.Data.SqlClient;

namespace MelleNo2Klient;

internal static class NetFrameworkExtensions
{
    public static Task CloseAsync(this SqlConnection connection)
    {
        if (connection == null)
        {
            throw new ArgumentNullException(nameof(connection));
        }

        connection.Close();
        return Task.CompletedTask;
    }

    /// <summary>
    /// The cancellation token is ignored; the call goes to the token-less FlushAsync.
    /// </summary>
    public static Task FlushAsync(this TextWriter textWriter, CancellationToken cancellationToken = default)
    {
        return textWriter.FlushAsync();
    }
}
