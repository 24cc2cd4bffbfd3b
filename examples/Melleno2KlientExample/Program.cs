// The library's example: builds a client from its arguments, adds a shipment of the files given,
// runs the exchange and prints the installation's shipments.
//   Melleno2KlientExample <connectionString> <wsUrl> <wsUser> <wsPass> <idInstalacji | PUNKT/NIP/APLIKACJA> <idAplikacjiCel> [file ...]
// An installation written PUNKT/NIP/APLIKACJA is first registered with the service.
using FensaRio;
using FensaRio.Model;
using MelleNo2Klient;
using Melleno2WebServiceGateway.Contracts;
using Microsoft.Extensions.Logging;

// Builds a Melleno2 client from the arguments, registers a new installation when asked, sends one
// shipment of the given files, runs the exchange for the installation and prints its shipments.
// The installation id is used by each later call, so a newly registered id replaces the argument.
// The exit code is 2 on bad usage and 1 when registration or the exchange fails. A failed shipment
// is printed but does not change the exit code.
if (args.Length < 6)
{
    Console.Error.WriteLine("usage: Melleno2KlientExample <connectionString> <wsUrl> <wsUser> <wsPass> <idInstalacji | PUNKT/NIP/APLIKACJA> <idAplikacjiCel> [file ...]");
    return 2;
}
using var loggerFactory = LoggerFactory.Create(b => b.AddSimpleConsole().SetMinimumLevel(LogLevel.Warning));
var klient = Melleno2KlientBuilder.Create()
    .WithWebService(new Melleno2WebServiceOptions { Url = args[1], User = args[2], Pass = args[3] })
    .WithParameters(new Melleno2KlientParameters { ConnectionString = args[0] })
    .WithLogger(loggerFactory.CreateLogger("Melleno2Klient"))
    .Build();

var idInstalacji = args[4];
// Only an argument that splits into exactly three parts is registered: "A/B/C" gives punkt A, nip
// B and aplikacja C, while a plain id, or one with four parts, is used as written.
if (idInstalacji.Split('/') is [var punkt, var nip, var aplikacja])
{
    var nowa = await klient.GeneratorInstalacji(punkt, nip, aplikacja);
    if (nowa.IsFailure)
    {
        Console.Error.WriteLine($"GeneratorInstalacji: {nowa.Error.ToFormattedMessage()}");
        return 1;
    }
    idInstalacji = nowa.Value;
    Console.WriteLine($"Instalacja: {idInstalacji}");
}

// Files from the seventh argument on are made absolute against the current directory, because each
// path is sent as the file's name; with no files, no shipment is added.
var pliki = args.Skip(6).Select(Path.GetFullPath).ToArray();
if (pliki.Length > 0)
{
    // Each file's type is its upper-cased extension without the dot, so "faktura.xml" gives Typ
    // "XML".
    var dodana = await klient.DodajPrzesylkeTyped(new DodajPrzesylke
    {
        IdInstalacji = idInstalacji,
        IdAplikacjiCel = args[5],
        Nazwa = "Przykład",
        DataWys = DateTime.Today,
        DataWykOd = DateTime.Today,
        Pliki = new DodajPrzesylkePliki { Plik = pliki.Select(p => new DodajPrzesylkePlik { Nazwa = p, Typ = Path.GetExtension(p).TrimStart('.').ToUpperInvariant() }).ToArray() }
    });
    Console.WriteLine(dodana.IsSuccess ? $"Przesyłka: {dodana.Value}" : $"DodajPrzesylke: {dodana.Error.ToFormattedMessage()}");
}

var wymiana = await klient.Wymiana(idInstalacji);
Console.WriteLine(wymiana.IsSuccess ? "Wymiana: OK" : $"Wymiana: {wymiana.Error.ToFormattedMessage()}");

var lista = await klient.ListaPrzesylekTyped(idInstalacji: idInstalacji);
// A null Value or a null list prints nothing.
foreach (var p in lista.Value?.Przesylki ?? [])
    Console.WriteLine($"{p.IdPrzesylki} {p.Kierunek} {p.Status} {p.Nazwa} paczek:{p.IloscPaczek}");
// The exit code depends only on the exchange, not on the listing.
return wymiana.IsSuccess ? 0 : 1;
