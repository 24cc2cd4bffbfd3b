using System;
using System.Xml.Serialization;

namespace FensaRio.Model;

/// <summary>
/// Plik
/// </summary>
[XmlRoot("PLIK")]
public class Plik
{
    /// <summary>
    /// Identyfikator pliku
    /// </summary>
    [XmlElement("ID_PLIKU")]
    public string IdPliku { get; set; }

    /// <summary>
    /// Identyfikator przesyłki
    /// </summary>
    [XmlElement("ID_PRZESYLKI")]
    public string IdPrzesylki { get; set; }

    /// <summary>
    /// Nazwa
    /// </summary>
    [XmlElement("NAZWA")]
    public string Nazwa { get; set; }

    /// <summary>
    /// Ścieżka
    /// </summary>
    [XmlElement("SCIEZKA")]
    public string Sciezka { get; set; }

    /// <summary>
    /// Typ ID
    /// </summary>
    [XmlElement("TYP_ID")]
    public string IdTypu { get; set; }

    /// <summary>
    /// Typ
    /// </summary>
    [XmlElement("TYP")]
    public string Typ { get; set; }

    /// <summary>
    /// Kolejność
    /// </summary>
    [XmlElement("KOLEJNOSC")]
    public int Kolejnosc { get; set; }
    
    /// <summary>
    /// CRC
    /// </summary>
    [XmlElement("CRC")]
    public string CRC { get; set; }

    /// <summary>
    /// Wersja
    /// </summary>
    [XmlElement("WERSJA")]
    public string Wersja { get; set; }

    /// <summary>
    /// Data pliku
    /// </summary>
    [XmlElement("DATA_PLIKU")]
    public DateTime Data { get; set; }

    /// <summary>
    /// Rozmiar
    /// </summary>
    [XmlElement("ROZMIAR")]
    public long Rozmiar { get; set; }

    /// <summary>
    /// Content
    /// </summary>
    [XmlElement("CONTENT", DataType = "base64Binary")]
    public byte[] Content { get; set; }
}
