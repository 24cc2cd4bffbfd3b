namespace FensaRio.Model;

/// <summary>
/// Informacje o wynikach wykonania procedury Promotora na przesłanej przesyłce
/// Status przesyłki: N = nowa; O = obsłużona OK;
/// B = obsłużona z błędami; F = obsłużona z fatalnym błędem
/// </summary>
public class PDI
{
    public string IdPrzesylki { get; set; }
    public string IdInstalacji { get; set; }
    /// <summary>
    /// A plain string; the N, O, B and F letters above are not enforced here.
    /// </summary>
    public string Status { get; set; }
}
