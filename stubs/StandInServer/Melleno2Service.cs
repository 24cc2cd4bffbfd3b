// Stand-in for the Melleno2 web service: SOAP 1.1 as the WCF client sends it (namespace
// urn:kolexoffice:Melleno2_WSDL, elements sUser, sPass, ...). Points come from its settings;
// installations, announced packages and reported statuses are kept while it runs.
using System.Collections.Concurrent;
using System.Xml.Linq;

namespace StandInServer;

public class Melleno2Service
{
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Ns = "urn:kolexoffice:Melleno2_WSDL";

    private readonly IConfigurationSection settings;
    private readonly ConcurrentDictionary<string, (string Punkt, string IdAplikacji)> instalacje = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, XElement> paczki = new();
    private readonly object blokada = new();

    /// <summary>Statuses reported per installation and package.</summary>
    public ConcurrentDictionary<string, string> Statusy { get; } = new(StringComparer.OrdinalIgnoreCase);

    public Melleno2Service(IConfigurationSection settings)
    {
        this.settings = settings;
    }

    public async Task<IResult> Handle(HttpRequest request)
    {
        var envelope = await XDocument.LoadAsync(request.Body, LoadOptions.None, request.HttpContext.RequestAborted);
        var operation = envelope.Root!.Element(Soap + "Body")!.Elements().First();
        string Arg(string name) => operation.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value ?? string.Empty;
        if (Arg("sUser") != settings["User"] || Arg("sPass") != settings["Pass"])
            return Fault("Nieprawidłowy użytkownik lub hasło");
        var name = operation.Name.LocalName;
        string result;
        lock (blokada)
        {
            result = name switch
            {
                "Halo" => instalacje.ContainsKey(Arg("sID")) ? "[OK]" : "[ERR_ID]",
                "PunktInfo" => PunktInfo(Arg("sID")),
                "GeneratorInstalacji" => GeneratorInstalacji(Arg("sPunkt"), Arg("sNIP"), Arg("sIdAplikacji")),
                "InstalacjaPunkt" => instalacje.FirstOrDefault(i => i.Value.Punkt == Arg("sPunkt") && string.Equals(i.Value.IdAplikacji, Arg("sIdAplikacji"), StringComparison.OrdinalIgnoreCase)).Key ?? "[ERR_PUNKT]",
                "ListaPlikow" => ListaPlikow(Arg("sID")),
                "AdresFTP" => AdresFtp(Arg("sID")),
                "NowePliki" => NowePliki(Arg("sID"), Arg("sXML")),
                "ZmianaStatusow" => ZmianaStatusow(Arg("sID"), Arg("sXML")),
                _ => null
            };
        }
        if (result == null)
            return Fault($"Nieobsługiwana operacja {name}");
        var reply = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
            new XElement(Soap + "Body", new XElement(Ns + (name + "Response"), new XElement(Ns + (name + "Result"), result)))));
        return Results.Text(reply.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
    }

    private static IResult Fault(string message)
    {
        var fault = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
            new XElement(Soap + "Body", new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", message)))));
        return Results.Text(fault.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8", statusCode: 500);
    }

    private IConfigurationSection Punkt(string punkt) =>
        settings.GetSection("Punkty").GetChildren().FirstOrDefault(p => p["Punkt"] == punkt);

    private string PunktInfo(string idInstalacji)
    {
        var punkt = instalacje.TryGetValue(idInstalacji, out var i) ? Punkt(i.Punkt) : null;
        var root = new XElement("Punkty");
        if (punkt != null)
            root.Add(new XElement("Punkt", new XElement("punkt", punkt["Punkt"]), new XElement("nazwa1", punkt["Nazwa1"]),
                new XElement("nazwa2", punkt["Nazwa2"]), new XElement("adres1", punkt["Adres1"]), new XElement("adres2", punkt["Adres2"]),
                new XElement("opis", punkt["Opis"]), new XElement("csk", punkt["Csk"]), new XElement("nip", punkt["Nip"]),
                new XElement("punkt_aktywny", punkt["PunktAktywny"]), new XElement("instalacja_aktywna", punkt["InstalacjaAktywna"])));
        return root.ToString(SaveOptions.DisableFormatting);
    }

    private string GeneratorInstalacji(string punkt, string nip, string idAplikacji)
    {
        var dane = Punkt(punkt);
        if (dane == null)
            return "[ERR_PUNKT]";
        if (dane["Nip"]!.Replace("-", "") != nip.Replace("-", ""))
            return "[ERR_NIP]";
        var id = Guid.NewGuid().ToString("B").ToUpperInvariant();
        instalacje[id] = (punkt, idAplikacji);
        return id;
    }

    /// <summary>The packages announced for the installation's application and not yet reported downloaded by it.</summary>
    private string ListaPlikow(string idInstalacji)
    {
        if (!instalacje.TryGetValue(idInstalacji, out var instalacja))
            return "[ERR_ID]";
        var pobrane = new[] { "POB", "DOW", "WYK", "PTR" };
        var lista = paczki.Values.Where(p => string.Equals((string)p.Element("id_aplikacji_cel"), instalacja.IdAplikacji, StringComparison.OrdinalIgnoreCase)
            && !pobrane.Contains(Statusy.GetValueOrDefault(idInstalacji + "|" + (string)p.Element("id_paczki"))));
        return new XElement("Paczki", lista).ToString(SaveOptions.DisableFormatting);
    }

    private string AdresFtp(string idInstalacji)
    {
        if (!instalacje.ContainsKey(idInstalacji))
            return "[ERR_ID]";
        var ftp = settings.GetSection("Ftp");
        return new XElement("DaneFTP", new XElement("Host", ftp["Host"]), new XElement("Path", ftp["Path"]),
            new XElement("User", ftp["User"]), new XElement("Pass", ftp["Pass"])).ToString(SaveOptions.DisableFormatting);
    }

    private string NowePliki(string idInstalacji, string xml)
    {
        if (!instalacje.ContainsKey(idInstalacji))
            return "[ERR_ID]";
        foreach (var paczka in XElement.Parse(xml).Elements("Paczka"))
            paczki[(string)paczka.Element("id_paczki")] = paczka;
        return "[OK]";
    }

    private string ZmianaStatusow(string idInstalacji, string xml)
    {
        if (!instalacje.ContainsKey(idInstalacji))
            return "[ERR_ID]";
        foreach (var status in XElement.Parse(xml).Elements("StatusPaczki"))
            Statusy[idInstalacji + "|" + (string)status.Element("IdPaczki")] = (string)status.Element("Status");
        return "[OK]";
    }
}
