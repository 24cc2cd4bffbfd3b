/*
 * Maps a PRZESYLKI root element's repeated PRZESYLKA children to a list of Przesylka items.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FensaRio.Model;

/// <summary>
/// Lista przesyłek
/// </summary>
[XmlRoot("PRZESYLKI")]
public class ListaPrzesylek
{
    [XmlElement("PRZESYLKA")]
    public List<Przesylka> Przesylki { get; set; }
}
