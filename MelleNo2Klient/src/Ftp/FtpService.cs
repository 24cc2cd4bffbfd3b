using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using FluentFTP;
using FensaRio;

namespace MelleNo2Klient.Ftp;

/// <summary>
/// Services for handling async FTP client-server transactions
/// </summary>
internal class FtpService : IAsyncDisposable
{
    // a pool to store connected ftp clients as cached items dedicated for a FTP host, with cache also used while multithreading
    private readonly ConcurrentDictionary<FtpConfig, AsyncFtpClient> _cacheFtpClient = new();

    // A cached client runs one transfer at a time, so transfers through this service wait for
    // each other.
    private readonly SemaphoreSlim _transferLock = new(1, 1);

    private readonly ILogger _logger;

    internal FtpService(ILogger logger)
    {
        // Falls back to NullLogger, so _logger is never null after construction.
        _logger = logger ?? Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;
    }

    /// <summary>
    /// Returns an FTP client connected to the host address pointed out in parameter ftpOperation.
    /// In the case of an already connected client, a connection is not re-established.
    /// </summary>
    /// <returns>Connected FTP client</returns>
    private async Task<AsyncFtpClient> GetClientFromCache(FtpOperation ftpOperation, CancellationToken cancellationToken)
    {
        /* If no cached client exists for the keys ftpOperation.FtpHost, ftpOperation.FtpUser, ftpOperation.FtpPass,
         a new one is created; a disconnected client is connected again */

        FtpConfig ftpConfig = new(ftpOperation.FtpHost, ftpOperation.FtpUser, ftpOperation.FtpPass);

        // GetOrAdd hands every thread the client that was cached, so no connected client is left
        // outside the cache.
        AsyncFtpClient client = _cacheFtpClient.GetOrAdd(ftpConfig, config => new AsyncFtpClient(config.Host, config.User, config.Pass));

        if (!client.IsConnected)
        {
            await client.Connect(cancellationToken).ConfigureAwait(false);
        }

        return client;
    }

    /// <summary>
    /// Downloads an FTP file and stores it in the specified location in the local file system
    /// </summary>
    /// <returns>
    /// <see cref="Result.Success"/> when no errors have been retrieved, otherwise <see cref="Result.Failure(Error)"/> with the corresponding <see cref="Error"/>
    /// </returns>
    public async Task<Result> DownloadFileAsync(FtpOperation ftpOperation, CancellationToken cancellationToken = default)
    {
        await _transferLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            AsyncFtpClient client = await GetClientFromCache(ftpOperation, cancellationToken).ConfigureAwait(false);

            // Rechecked after the connect attempt, so a client that stays disconnected yields a
            // failure result rather than a transfer attempt.
            if (client.IsConnected)
            {
                FtpStatus status = await client.DownloadFile(
                    ftpOperation.LocalPath,
                    ftpOperation.RemotePath,
                    FtpLocalExists.Overwrite,
                    verifyOptions: FtpVerify.None,
                    token: cancellationToken
                ).ConfigureAwait(false);

                if (status == FtpStatus.Success)
                {
                    return Result.Success();
                }

                return Result.Failure
                (
                    new Error
                    (
                        nameof(FtpService) + "." + nameof(DownloadFileAsync),
                        $"Failed to download file from FTP server."
                        + $" Remote path: '{ftpOperation.RemotePath}', Local path: '{ftpOperation.LocalPath}', Status: {status}."
                    )
                );
            }

            return Result.Failure
            (
                new Error
                (
                    nameof(FtpService) + "." + nameof(DownloadFileAsync),
                    "No connection to FTP server"
                )
            );
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Błąd pobierania pliku z serwera FTP");
            return Result.Failure
            (
                new Error
                (
                    nameof(FtpService) + "." + nameof(DownloadFileAsync),
                    ex.Message
                )
            );
        }
        finally
        {
            _transferLock.Release();
        }
    }

    /// <summary>
    /// Uploads a file from the local filesystem to the FTP server under the specified remote path.
    /// </summary>
    /// <returns>
    /// <see cref="Result.Success"/> when no errors have been retrieved, otherwise <see cref="Result.Failure(Error)"/> with the corresponding <see cref="Error"/>
    /// </returns>
    public async Task<Result> UploadFileAsync(FtpOperation ftpOperation, CancellationToken cancellationToken = default)
    {
        await _transferLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            AsyncFtpClient client = await GetClientFromCache(ftpOperation, cancellationToken).ConfigureAwait(false);

            if (client.IsConnected)
            {
                FtpStatus status = await client.UploadFile(
                    ftpOperation.LocalPath,
                    ftpOperation.RemotePath,
                    FtpRemoteExists.Overwrite,
                    verifyOptions: FtpVerify.None,
                    token: cancellationToken
                ).ConfigureAwait(false);

                if (status == FtpStatus.Success)
                {
                    return Result.Success();
                }

                return Result.Failure
                (
                    new Error
                    (
                        nameof(FtpService) + "." + nameof(UploadFileAsync),
                        $"Failed to upload file to FTP server."
                        + $" Local path: '{ftpOperation.LocalPath}', Remote path: '{ftpOperation.RemotePath}', Status: {status}."
                    )
                );
            }
            return Result.Failure
            (
                new Error
                (
                    nameof(FtpService) + "." + nameof(UploadFileAsync),
                    "No connection to FTP server"
                )
            );
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Błąd wysyłania pliku na serwer FTP");
            return Result.Failure
            (
                new Error
                (
                    nameof(FtpService) + "." + nameof(UploadFileAsync),
                    ex.Message
                )
            );
        }
        finally
        {
            _transferLock.Release();
        }
    }

    /// <summary>
    /// Disconnects and disposes every cached client, then empties the cache; a later call would
    /// create and connect a new client.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_cacheFtpClient?.Count > 0)
        {
            foreach (AsyncFtpClient client in _cacheFtpClient.Values)
            {
                if (client.IsConnected)
                {
                    await client.Disconnect().ConfigureAwait(false);
                }
                await client.DisposeAsync().ConfigureAwait(false);
            }
            _cacheFtpClient.Clear();
        }
    }
}
