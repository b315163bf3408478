// Stand-in for the game platform's web API server and SignalR signal server (see README.md).
// One ASP.NET Core app on loopback: the web API (/api/...), its pages (/login, /logout,
// /content-login, /static/...), the signal hub (/general) and the control endpoint (/control),
// all over one in-memory store seeded from seed.json.
//   dotnet run --project stubs/platform-server -- --urls http://127.0.0.1:5080 [--seed path/to/seed.json]
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using PlatformServer;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
builder.Logging.SetMinimumLevel(LogLevel.Warning);

// Loopback only: a host that is not loopback is replaced by 127.0.0.1.
var urls = (builder.Configuration["urls"] ?? "http://127.0.0.1:5080")
    .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
    .Select(u => Regex.Replace(u, @"^(https?://)(\[[^\]]*\]|[^:/]+)", m =>
        m.Groups[2].Value is "127.0.0.1" or "localhost" or "[::1]" ? m.Value : m.Groups[1].Value + "127.0.0.1"))
    .ToArray();
builder.WebHost.UseUrls(urls);

var seedPath = builder.Configuration["seed"] ?? Environment.GetEnvironmentVariable("PLATFORM_SEED") ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
var store = new Store(Seed.Load(seedPath));

builder.Services.AddSignalR();
builder.Services.AddSingleton(store);
builder.Services.AddSingleton<Notifier>();
builder.Services.AddSingleton<Control>();

var app = builder.Build();

// The social page posts chat images from the launcher's own origin.
app.Use(async (ctx, next) =>
{
    ctx.Response.Headers["Access-Control-Allow-Origin"] = "*";
    if (HttpMethods.IsOptions(ctx.Request.Method) && ctx.Request.Headers.ContainsKey("Access-Control-Request-Method"))
    {
        ctx.Response.Headers["Access-Control-Allow-Methods"] = "GET, POST, OPTIONS";
        ctx.Response.Headers["Access-Control-Allow-Headers"] = "*";
        ctx.Response.StatusCode = 204;
        return;
    }
    await next();
});
app.Use((ctx, next) => Api.Checks(ctx, next, store));

Api.MapAll(app, store);
Pages.Map(app, store);
app.MapHub<GeneralHub>("/general");

var control = app.Services.GetRequiredService<Control>();
app.MapPost("/control", async (HttpContext ctx) =>
{
    if (ctx.Connection.RemoteIpAddress is { } ip && !IPAddress.IsLoopback(ip)) return Results.StatusCode(403);
    var line = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
    return Results.Text((await control.Run(line.Trim())).ToJson(), "application/json; charset=utf-8");
});

await app.StartAsync();
var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()?.Addresses.FirstOrDefault() ?? urls[0];
lock (store.Sync) store.BaseUrl = address.TrimEnd('/');
Console.WriteLine($"READY {store.BaseUrl} seed={seedPath}");

// Control commands on stdin; a closed stdin (tests, CI) just ends this loop.
_ = Task.Run(async () =>
{
    string line;
    while ((line = await Console.In.ReadLineAsync()) != null)
    {
        if (string.IsNullOrWhiteSpace(line)) continue;
        var reply = await control.Run(line.Trim());
        Console.WriteLine(reply.Ok && reply.Result is string text ? text : reply.ToJson());
    }
});

await app.WaitForShutdownAsync();
