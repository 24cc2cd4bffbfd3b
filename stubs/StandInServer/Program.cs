// Stand-in server for the outside services that can't be had here: the Melleno2 web service
// (SOAP 1.1), the Monitor API and its auth server's /api/info, the central API, the eArchiwum
// web service (SOAP 1.1). It listens on 127.0.0.1 only, keeps its state in memory while it runs and answers
// from that state; GET /stand-in/... lets a caller read back what it stored.
using StandInServer;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var melleno2 = new Melleno2Service(app.Configuration.GetSection("Melleno2"));
app.MapPost("/melleno2", melleno2.Handle);
app.MapGet("/stand-in/melleno2/statusy", () => melleno2.Statusy);

var monitorApiKey = app.Configuration["MonitorApi:ApiKey"];
var autoUpdaterStatuses = new System.Collections.Concurrent.ConcurrentQueue<System.Text.Json.JsonElement>();
app.MapPost("/api/v1/autoupdater-monitoring", (HttpRequest request, System.Text.Json.JsonElement status) =>
{
    if (request.Headers["X-API-KEY"] != monitorApiKey)
        return Results.Unauthorized();
    autoUpdaterStatuses.Enqueue(status);
    return Results.Ok();
});
app.MapGet("/stand-in/monitor/autoupdater", () => autoUpdaterStatuses);
app.MapGet("/api/info", () => new { name = "Stand-in auth server", version = "1.0" });

// The Monitor API's eArchiwum reports (XML) and monitoring errors (JSON).
var reports = new System.Collections.Concurrent.ConcurrentQueue<string>();
var errors = new System.Collections.Concurrent.ConcurrentQueue<System.Text.Json.JsonElement>();
app.MapPost("/api/v1/input-data", async (HttpRequest request) =>
{
    if (request.Headers["X-API-KEY"] != monitorApiKey)
        return Results.Unauthorized();
    var xml = await new StreamReader(request.Body).ReadToEndAsync();
    System.Xml.Linq.XElement.Parse(xml);
    reports.Enqueue(xml);
    return Results.Ok();
});
app.MapPost("/api/v1/monitoring/add-blad-monitoringu", (HttpRequest request, System.Text.Json.JsonElement error) =>
{
    if (request.Headers["X-API-KEY"] != monitorApiKey)
        return Results.Unauthorized();
    errors.Enqueue(error);
    return Results.Ok();
});
app.MapGet("/stand-in/monitor/input-data", () => reports);
app.MapGet("/stand-in/monitor/bledy", () => errors);

var eArchiwum = new EArchiwumService(app.Configuration.GetSection("EArchiwum"));
app.MapPost("/{**path}", (string path, HttpRequest request) =>
    path.EndsWith("eArchiwum_WS_Public.asmx", StringComparison.Ordinal) ? eArchiwum.Handle(request) : Task.FromResult(Results.NotFound()));
app.MapPost("/stand-in/earchiwum/zdarzenia", (System.Text.Json.JsonElement z) =>
    new { timestamp = eArchiwum.DodajZdarzenie(z.GetProperty("typ").GetString(), z.GetProperty("opis").GetString()) });

// The central API: stores the stock lists it is sent; a row without selling point or product is refused.
var wholesale = new System.Collections.Concurrent.ConcurrentQueue<System.Text.Json.JsonElement>();
app.MapPost("/api/WholesaleAndClientAppData/DaneZHurtowniIAplikacjiKlienckiej", (System.Text.Json.JsonElement body) =>
{
    var rows = body.GetProperty("list").EnumerateArray().ToList();
    if (rows.Any(r => string.IsNullOrEmpty(r.GetProperty("S").GetString()) || string.IsNullOrEmpty(r.GetProperty("P").GetString())))
        return Results.BadRequest("Each row needs S (selling point) and P (product)");
    rows.ForEach(wholesale.Enqueue);
    return Results.Ok(new { success = true });
});
app.MapGet("/stand-in/central/wholesale", () => wholesale);

app.Run();
