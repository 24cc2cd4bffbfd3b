namespace FensaRio.Model;

/// <summary>
/// Preferencje:
/// 16399   IDInstalacji         PromotorProgram<br></br>
/// 16396   ConnectionString
/// </summary>
public class Melleno2KlientParameters
{
    public string IdInstalacji { get; set; }
    /// <summary>
    /// RozmiarPaczki below defaults to 10,000,000 bytes in decimal megabytes, 485,760 bytes short
    /// of 10 MiB.
    /// </summary>
    public string ConnectionString { get; set; }

    /// <summary>
    /// IDX2.2: Rozmiar jednej paczki w bajtach
    /// 10 MB = 10000000 B - rozmiar domyślny
    /// źródło informacji: MELLENO_ch.pdf p.12.5.3.2
    /// </summary>
    public int RozmiarPaczki { get; set; } = 10_000_000;
}
