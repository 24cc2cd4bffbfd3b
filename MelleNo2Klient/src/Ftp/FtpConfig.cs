namespace MelleNo2Klient.Ftp;

/// <summary>
/// A record describing ftp parameters (IPv4 address or DNS host name, username, password)
/// </summary>
internal record FtpConfig
{
    /// <summary>
    /// Record value equality over Host, User and Pass lets FtpService use equal configs as one
    /// cache key.
    /// </summary>
    public string Host { get; private set; }
    public string User { get; private set; }
    public string Pass { get; private set; }

    /// <param name="host">IPv4 address or DNS host name</param>
    /// <param name="user">FTP username</param>
    /// <param name="pass">Plain text password</param>
    internal FtpConfig(string host, string user, string pass)
    {
        // Null is rejected here, so cache keys never hold null members.
        Host = host ?? throw new ArgumentNullException(nameof(host));
        User = user ?? throw new ArgumentNullException(nameof(user));
        Pass = pass ?? throw new ArgumentNullException(nameof(pass));
    }
}
