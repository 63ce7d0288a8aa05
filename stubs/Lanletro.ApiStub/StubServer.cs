// Stand-in for the SystemDb, CustomerDb and MailOtp API servers: one program serving all three on one loopback port.
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;

namespace Lanletro.ApiStub;

/// <summary>
/// Builds and starts the stand-in. Any bearer token is accepted (sign-in is Azure AD's and is not rebuilt): a JWT's
/// oid claim names the caller, any other token stands for the seeded default user. Requests without one get 401,
/// except the MailOtp routes, which the client calls without auth.
/// </summary>
public sealed class StubServer : IAsyncDisposable
{
    private readonly WebApplication _app;

    private StubServer(WebApplication app, Store store)
    {
        _app = app;
        Store = store;
        BaseAddress = new Uri(app.Urls.First() + "/");
    }

    public Store Store { get; }

    /// <summary>The address to use for ApiEndpoints:SystemDbApi, CustomerDbApi and MailOtpApi alike.</summary>
    public Uri BaseAddress { get; }

    /// <summary>Starts the stand-in in-process on 127.0.0.1; port 0 takes a free port.</summary>
    public static async Task<StubServer> StartAsync(int port = 0)
    {
        var store = new Store();
        var app = Build(["--urls", $"http://127.0.0.1:{port}"], store);
        await app.StartAsync();
        return new StubServer(app, store);
    }

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
    }

    public static WebApplication Build(string[] args, Store store)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Services.AddSignalR();
        var app = builder.Build();
        store.Hubs = new HubSender(
            app.Services.GetRequiredService<IHubContext<NotificationHub>>(),
            app.Services.GetRequiredService<IHubContext<AdminUserHub>>(),
            app.Services.GetRequiredService<IHubContext<CustomerNotificationHub>>());

        app.Use((ctx, next) =>
        {
            // The clients' handlers rewrite api/... to api/v1/...; both forms are served.
            if (ctx.Request.Path.StartsWithSegments("/api/v1", out var rest)) ctx.Request.Path = "/api" + rest;
            var header = ctx.Request.Headers.Authorization.ToString();
            var token = header.StartsWith("Bearer ") ? header[7..] : ctx.Request.Query["access_token"].ToString();
            if (token.Length > 0)
                ctx.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, UserOf(token, store))], "Bearer"));
            else if (!MailOtpApi.Paths.Any(p => ctx.Request.Path.StartsWithSegments(p)))
            {
                ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return Task.CompletedTask;
            }
            return next(ctx);
        });
        app.UseRouting();
        app.MapHub<NotificationHub>("/hubs/notification");
        app.MapHub<AdminUserHub>("/hubs/adminuser");
        app.MapHub<CustomerNotificationHub>("/hubs/customer-notification");
        SystemDbApi.Map(app, store);
        AdminUserApi.Map(app, store);
        CustomerDbApi.Map(app, store);
        MailOtpApi.Map(app, store);
        CmnApi.Map(app, store);
        OfficeApi.Map(app, store);
        OfficeMastersApi.Map(app, store);
        MemoApi.Map(app, store);
        MigrationApi.Map(app, store);
        return app;
    }

    /// <summary>A session token of this stand-in: an unsigned JWT whose oid is the caller.</summary>
    internal static string Token(string oid, long exp)
        => $"{B64(new { alg = "none" })}.{B64(new { oid, exp })}.stub";

    private static string B64(object o)
        => Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(o)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private static string UserOf(string token, Store store)
    {
        var parts = token.Split('.');
        if (parts.Length == 3)
        {
            try
            {
                var p = parts[1].Replace('-', '+').Replace('_', '/');
                var claims = JsonNode.Parse(Convert.FromBase64String(p.PadRight(p.Length + (4 - p.Length % 4) % 4, '=')));
                if ((J.S(claims?["oid"]) ?? J.S(claims?["sub"])) is { Length: > 0 } oid) return oid;
            }
            catch (Exception e) when (e is FormatException or JsonException or InvalidOperationException)
            {
                // Not a JWT after all: the default user.
            }
        }
        return store.DefaultUserId;
    }
}

internal static class HttpContextExtensions
{
    /// <summary>The caller: the oid of the bearer token.</summary>
    public static string Me(this HttpContext c) => c.User.FindFirstValue(ClaimTypes.NameIdentifier)!;
}
