/*
 * Checks XmlUtils.Deserialize on a point reply declared as windows-1250, and on blank and
 * truncated input.
 */
using System.Text;
using Melleno2WebServiceGateway.Contracts;
using Melleno2WebServiceGateway.MellenoModel;

namespace Backend.Tests;

public class XmlUtilsTests
{
    /// <summary>
    /// Registers the code-page provider, which .NET needs before windows-1250 can be resolved. The
    /// static constructor runs before any test of this class.
    /// </summary>
    static XmlUtilsTests() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    [Fact]
    public void DeserializeReadsAPointReply()
    {
        var punkty = XmlUtils.Deserialize<Punkty>(
            "<?xml version=\"1.0\" encoding=\"windows-1250\"?><Punkty><Punkt><punkt>P1</punkt><nazwa1>Sklep Łódź</nazwa1><nip>123-456-78-90</nip><punkt_aktywny>T</punkt_aktywny></Punkt></Punkty>");
        Assert.Equal("P1", punkty.Punkt.Punkt);
        Assert.Equal("Sklep Łódź", punkty.Punkt.Nazwa1);
        Assert.Equal("123-456-78-90", punkty.Punkt.Nip);
        Assert.Equal("T", punkty.Punkt.PunktAktywny);
    }

    [Fact]
    public void DeserializeRejectsEmptyAndMalformedInput()
    {
        Assert.Throws<ArgumentException>(() => XmlUtils.Deserialize<Punkty>("  "));
        // Blank input is expected to throw ArgumentException; truncated XML is expected to throw
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => XmlUtils.Deserialize<Punkty>("<Punkty><Punkt>"));
    }
}
