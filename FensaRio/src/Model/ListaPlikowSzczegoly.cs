using System.Collections.Generic;
using System.Xml.Serialization;

namespace FensaRio.Model;

/// <summary>
/// Lista plików ze szczegółami
/// </summary>
[XmlRoot("PLIKI")]
public class ListaPlikowSzczegoly
{
    /// <summary>
    /// With no wrapper element, each PLIK element sits directly under the PLIKI root.
    /// </summary>
    [XmlElement("PLIK")]
    public List<PlikSzczegoly> Pliki { get; set; }
}
