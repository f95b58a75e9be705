// Stand-in for the tax-invoice web service that ExcelMoaddiyan talks to, which can't be had here.
// It signs in the one user of seed.json, serves that user's workspaces and Excel mappings, and keeps
// the invoices it is sent, writing each workspace's invoices to <data>/<workspaceId>.json and the
// live sessions to <data>/sessions.json.
// Start: dotnet run --project stubs/TaxInvoiceServer -- --urls http://127.0.0.1:5080 [--data DIR]
using System.Collections.Concurrent;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using RSecurityBackend.Models.Auth.ViewModels;
using TadbirTaxService.Models.Import;
using TadbirTaxService.Models.Intamedia;
using TadbirTaxService.Models.Workspace;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var jsonSettings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };
var seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")))!;
var dataFolder = app.Configuration["data"] ?? Path.Combine(builder.Environment.ContentRootPath, "data");
Directory.CreateDirectory(dataFolder);
// token -> session id of the seeded user, kept in the data folder so that a restart keeps them
var sessionsFile = Path.Combine(dataFolder, "sessions.json");
var sessions = File.Exists(sessionsFile)
    ? JsonConvert.DeserializeObject<ConcurrentDictionary<string, Guid>>(File.ReadAllText(sessionsFile))!
    : new ConcurrentDictionary<string, Guid>();
void SaveSessions() => File.WriteAllText(sessionsFile, JsonConvert.SerializeObject(sessions));
var invoices = seed.Workspaces.ToDictionary(w => w.Workspace.Id, w =>
{
    var file = Path.Combine(dataFolder, $"{w.Workspace.Id}.json");
    return File.Exists(file)
        ? JsonConvert.DeserializeObject<List<IntamediaInvoice>>(File.ReadAllText(file))!
        : new List<IntamediaInvoice>();
});

IResult Json(object? value, int statusCode = StatusCodes.Status200OK) =>
    Results.Text(JsonConvert.SerializeObject(value, jsonSettings), "application/json", Encoding.UTF8, statusCode);

async Task<T?> ReadAsync<T>(HttpRequest request) =>
    JsonConvert.DeserializeObject<T>(await new StreamReader(request.Body).ReadToEndAsync());

// Every call but the sign-in needs "Authorization: bearer <token>" of a live session.
app.Use(async (context, next) =>
{
    var header = context.Request.Headers.Authorization.ToString();
    if (context.Request.Path != "/api/users/login" &&
        !(header.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) && sessions.ContainsKey(header[7..].Trim())))
    {
        await Json("نشست شما معتبر نیست. لطفاً دوباره وارد شوید.", StatusCodes.Status401Unauthorized).ExecuteAsync(context);
        return;
    }
    await next();
});

app.MapPost("/api/users/login", async (HttpRequest request) =>
{
    var login = await ReadAsync<LoginViewModel>(request);
    if (login == null || login.Username != seed.User.Username || login.Password != seed.User.Password)
        return Json("نام کاربری یا گذرواژه نادرست است.", StatusCodes.Status400BadRequest);
    var user = new LoggedOnUserModel
    {
        User = new PublicAppUser { Id = seed.User.Id },
        Token = Convert.ToBase64String(Guid.NewGuid().ToByteArray()),
        SessionId = Guid.NewGuid()
    };
    sessions[user.Token] = user.SessionId;
    SaveSessions();
    return Json(user);
});

app.MapDelete("/api/users/delsession", (Guid userId, Guid sessionId) =>
{
    var session = sessions.FirstOrDefault(s => s.Value == sessionId);
    if (userId != seed.User.Id || session.Key == null || !sessions.TryRemove(session.Key, out _))
        return Json("نشست یافت نشد.", StatusCodes.Status400BadRequest);
    SaveSessions();
    return Json(true);
});

app.MapGet("/api/workspace/ex", (bool onlyActive, bool onlyOwned, bool onlyMember) =>
    Json(seed.Workspaces.Select(w => new WorkspaceExViewModel { Workspace = w.Workspace, TaxInfo = w.TaxInfo })));

app.MapGet("/api/excelmapping/{workspaceId:guid}", (Guid workspaceId) =>
{
    var workspace = seed.Workspaces.FirstOrDefault(w => w.Workspace.Id == workspaceId);
    return workspace == null ? Json("شرکت یافت نشد.", StatusCodes.Status400BadRequest) : Json(workspace.Mappings);
});

// Stores the invoices and answers null, or answers why none of them was stored: the workspace is
// unknown, or one of their numbers is taken already.
string? Store(Guid workspaceId, IntamediaInvoice[] sent)
{
    if (!invoices.TryGetValue(workspaceId, out var stored))
        return "شرکت یافت نشد.";
    lock (stored)
    {
        var taken = sent.Select(i => i.InvoiceNumber)
            .Where(n => stored.Any(i => i.InvoiceNumber == n) || sent.Count(i => i.InvoiceNumber == n) > 1).ToList();
        if (taken.Any())
            return $"صورتحساب با شمارهٔ {taken[0]} تکراری است.";
        foreach (var invoice in sent)
            invoice.WorkspaceId = workspaceId;
        stored.AddRange(sent);
        File.WriteAllText(Path.Combine(dataFolder, $"{workspaceId}.json"), JsonConvert.SerializeObject(stored, Formatting.Indented, jsonSettings));
    }
    return null;
}

app.MapPost("/api/invoice/{workspaceId:guid}", async (Guid workspaceId, HttpRequest request) =>
{
    var invoice = (await ReadAsync<IntamediaInvoice>(request))!;
    var error = Store(workspaceId, new[] { invoice });
    return error == null ? Json(invoice) : Json(error, StatusCodes.Status400BadRequest);
});

app.MapPost("/api/invoice/{workspaceId:guid}/batch", async (Guid workspaceId, HttpRequest request) =>
{
    var sent = (await ReadAsync<IntamediaInvoice[]>(request))!;
    var error = Store(workspaceId, sent);
    return error == null ? Json(sent) : Json(error, StatusCodes.Status400BadRequest);
});

app.MapGet("/api/invoice/{workspaceId:guid}/last", (Guid workspaceId) =>
{
    if (!invoices.TryGetValue(workspaceId, out var stored))
        return Json("شرکت یافت نشد.", StatusCodes.Status400BadRequest);
    lock (stored)
        return Json(stored.OrderByDescending(i => i.DateTime).ThenByDescending(i => i.InvoiceNumber).FirstOrDefault());
});

app.Run();

class Seed
{
    public SeedUser User { get; set; } = new();
    public List<SeedWorkspace> Workspaces { get; set; } = new();
}

class SeedUser
{
    public Guid Id { get; set; }
    public string Username { get; set; } = "";
    public string Password { get; set; } = "";
}

class SeedWorkspace : WorkspaceExViewModel
{
    public List<ExcelMapping> Mappings { get; set; } = new();
}

class LoginViewModel
{
    public string Username { get; set; } = "";
    public string Password { get; set; } = "";
}
