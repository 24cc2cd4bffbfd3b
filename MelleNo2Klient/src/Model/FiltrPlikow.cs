/*
 * Holds the optional filter values of ListaPlikowTyped in IMelleno2Klient as settable properties,
 * one per parameter in the same order. Each is nullable and starts unset.
 */
namespace MelleNo2Klient.Model;

/// <summary>
/// Adds PlikNazwa, PlikTyp, PlikWersja and Crc to the fields of FiltrPrzesylek. Each date criterion
/// comes as a Poczatek/Koniec pair.
/// </summary>
public class FiltrPlikow
{
    public string? IdPrzesylki { get; set; }
    public string? PlikNazwa { get; set; }
    public string? PlikTyp { get; set; }
    public string? PlikWersja { get; set; }
    public string? TypPrzesylki { get; set; }
    public string? IdAplikacjiZrodlo { get; set; }
    public string? IdAplikacjiCel { get; set; }
    public string? Wersja { get; set; }
    public string? WersjaPoprzednia { get; set; }
    public string? Kierunek { get; set; }
    public DateTime? DataOdbWysPoczatek { get; set; }
    public DateTime? DataOdbWysKoniec { get; set; }
    public DateTime? DataWykOdPoczatek { get; set; }
    public DateTime? DataWykOdKoniec { get; set; }
    public DateTime? DataWykDoPoczatek { get; set; }
    public DateTime? DataWykDoKoniec { get; set; }
    public DateTime? DataWpisuPoczatek { get; set; }
    public DateTime? DataWpisuKoniec { get; set; }
    public string? Status { get; set; }
    public string? Crc { get; set; }
    public string? IdInstalacji { get; set; }
}
