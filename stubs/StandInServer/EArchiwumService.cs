// Stand-in for the eArchiwum web service: SOAP 1.1 as the WCF client sends it (namespace
// Dravodor.eArchiwum.WS.Public), with the ParametryLogowaniaWS header checked against its settings.
// PublicWykonaj answers PublicConnectorZwrocInfo with a Raport of the events it holds after the
// given timestamp; events are added with POST /stand-in/earchiwum/zdarzenia.
using System.Collections.Concurrent;
using System.Xml.Linq;

namespace StandInServer;

public class EArchiwumService(IConfigurationSection settings)
{
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Ns = "Dravodor.eArchiwum.WS.Public";

    private readonly ConcurrentQueue<(long Timestamp, string Typ, string Opis)> zdarzenia = new();
    private long ostatni;

    public long DodajZdarzenie(string typ, string opis)
    {
        var timestamp = Interlocked.Increment(ref ostatni);
        zdarzenia.Enqueue((timestamp, typ, opis));
        return timestamp;
    }

    public async Task<IResult> Handle(HttpRequest request)
    {
        var envelope = await XDocument.LoadAsync(request.Body, LoadOptions.None, request.HttpContext.RequestAborted);
        var logowanie = envelope.Root!.Element(Soap + "Header")?.Element(Ns + "ParametryLogowaniaWS");
        if ((string)logowanie?.Element(Ns + "Login") != settings["Login"] || (string)logowanie?.Element(Ns + "Haslo") != settings["Haslo"])
            return Fault("Nieprawidłowy login lub hasło");
        var operation = envelope.Root.Element(Soap + "Body")!.Elements().First();
        if (operation.Name != Ns + "PublicWykonaj")
            return Fault($"Nieobsługiwana operacja {operation.Name.LocalName}");
        var metoda = XElement.Parse((string)operation.Element(Ns + "metodaXml"));
        if ((string)metoda.Element("NazwaMetody") != "PublicConnectorZwrocInfo")
            return Fault($"Nieznana metoda {(string)metoda.Element("NazwaMetody")}");
        var od = long.TryParse((string)metoda.Element("Parametry")?.Elements("Parametr")
            .FirstOrDefault(p => (string)p.Element("Nazwa") == "Timestamp")?.Element("Wartosc"), out var t) ? t : 0;
        var nowe = zdarzenia.Where(z => z.Timestamp > od).OrderBy(z => z.Timestamp).ToList();
        var raport = new XElement("Raport", new XAttribute("NewTimestamp", nowe.Count > 0 ? nowe[^1].Timestamp : od),
            nowe.Select(z => new XElement("Zdarzenie", new XAttribute("Timestamp", z.Timestamp), new XAttribute("Typ", z.Typ), z.Opis)));
        var reply = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
            new XElement(Soap + "Body", new XElement(Ns + "PublicWykonajResponse",
                new XElement(Ns + "PublicWykonajResult", raport.ToString(SaveOptions.DisableFormatting))))));
        return Results.Text(reply.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
    }

    private static IResult Fault(string message)
    {
        var fault = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
            new XElement(Soap + "Body", new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", message)))));
        return Results.Text(fault.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8", statusCode: 500);
    }
}
