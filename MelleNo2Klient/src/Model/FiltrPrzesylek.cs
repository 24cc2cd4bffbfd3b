/*
 * Holds the optional filter values of ListaPrzesylekTyped in IMelleno2Klient as settable
 * properties, in the same order.
 */
namespace MelleNo2Klient.Model;

/// <summary>
/// The explicit null initialisers change nothing, since nullable properties already start as null.
/// An instance left untouched sets no criterion at all.
/// </summary>
public class FiltrPrzesylek
{
    public string? IdPrzesylki { get; set; } = null;
    public string? TypPrzesylki { get; set; } = null;
    public string? IdAplikacjiZrodlo { get; set; } = null;
    public string? IdAplikacjiCel { get; set; } = null;
    public string? Wersja { get; set; } = null;
    public string? WersjaPoprzednia { get; set; } = null;
    public string? Kierunek { get; set; } = null;
    public DateTime? DataOdbWysPoczatek { get; set; } = null;
    public DateTime? DataOdbWysKoniec { get; set; } = null;
    public DateTime? DataWykOdPoczatek { get; set; } = null;
    public DateTime? DataWykOdKoniec { get; set; } = null;
    public DateTime? DataWykDoPoczatek { get; set; } = null;
    public DateTime? DataWykDoKoniec { get; set; } = null;
    public DateTime? DataWpisuPoczatek { get; set; } = null;
    public DateTime? DataWpisuKoniec { get; set; } = null;
    public string? Status { get; set; } = null;
    public string? IdInstalacji { get; set; } = null;
}
