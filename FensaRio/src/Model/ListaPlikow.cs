/*
 * Maps a PLIKI root element's repeated PLIK children to a list of Plik.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FensaRio.Model;

/// <summary>
/// Lista plików
/// </summary>
[XmlRoot("PLIKI")]
public class ListaPlikow
{
    [XmlElement("PLIK")]
    public List<Plik> Pliki { get; set; }
}
