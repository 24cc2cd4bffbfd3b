namespace MelleNo2Klient.Ftp;

/// <summary>
/// Describes either a download or an upload; the FtpService method called decides the direction.
/// </summary>
internal class FtpOperation
{
    public string LocalPath { get; private set; }

    public string RemotePath { get; private set; }

    /// <summary>
    /// Host, user and password together select the cached client in FtpService.
    /// </summary>
    public string FtpHost { get; private set; }

    public string FtpUser { get; private set; }

    public string FtpPass { get; private set; }

    /// <param name="localPath">Path to the file in the local filesystem</param>
    /// <param name="remotePath">Remote path or tag on the FTP server (can be the path of the file or the destination path where the local file is to be uploaded)</param>
    /// <param name="ftpHost">IPv4 address or DNS host name</param>
    /// <param name="ftpUser">FTP username</param>
    /// <param name="ftpPass">FTP password as plain text</param>
    /// <exception cref="ArgumentNullException">Thrown when any of the arguments is null</exception>
    internal FtpOperation(string localPath, string remotePath, string ftpHost, string ftpUser, string ftpPass)
    {
        // Every value is required; an empty string passes this check.
        LocalPath = localPath ?? throw new ArgumentNullException(nameof(localPath));
        RemotePath = remotePath ?? throw new ArgumentNullException(nameof(remotePath));
        FtpHost = ftpHost ?? throw new ArgumentNullException(nameof(ftpHost));
        FtpUser = ftpUser ?? throw new ArgumentNullException(nameof(ftpUser));
        FtpPass = ftpPass ?? throw new ArgumentNullException(nameof(ftpPass));
    }
}
