namespace FensaRio.Model;

/// <summary>
/// Informacje o wynikach wykonania procedury Promotora, które wykonała paczka w MELLENO<br />
/// Status paczki:<br />
/// I = importowana do składu efektywnego;<br />
/// W = w trakcie wykonywania prep2 przez Promotora;<br />
/// X = obsłużona przez Promotora OK;<br />
/// Y = obsłużona przez Promotora błędnie lub nie obsłużona wcale;<br />
/// F = problemy na porcie(np.zła nazwa, zły login lub hasło, brak uprawnień itd.);<br />
/// T = problemy z formatem paczki(rozpoznane np.na podstawie sumy kontrolnej, sprawdzenia rozmiarów itp.
/// </summary>
public class Paczka
{
    /// <summary>
    /// Every field is a free string. Status is meant to hold one of the letters listed above, but
    /// nothing in this class checks or restricts it.
    /// </summary>
    public string IdPaczki { get; set; }
    public string IdPrzesylki { get; set; }
    public string IdInstalacji { get; set; }
    public string FtpSciezka { get; set; }
    public string FtpUzytkownik { get; set; }
    public string FtpHaslo { get; set; }
    public string CRC { get; set; }
    /// <summary>
    /// Compare Status case-sensitively against the single letters listed above.
    /// </summary>
    public string Status { get; set; }
}
