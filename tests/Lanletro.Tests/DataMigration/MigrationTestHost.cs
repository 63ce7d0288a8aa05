using System.Collections.Concurrent;
using System.Data;
using System.Net;
using System.Text;
using Lanletro.Domain.DataMigration.Extensions;
using Lanletro.Domain.DataMigration.Services.Abstractions;
using Lanletro.Domain.DataMigration.Shaping;
using Lanletro.Shared.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;

namespace Lanletro.Tests.DataMigration;

/// <summary>
/// The data-migration plugin as the program registers it, with the Access reader, the HTTP handlers
/// and the hub replaced by the fakes below.
/// </summary>
internal static class MigrationTestHost
{
    public static ServiceProvider Build(AccessShapedReader reader, MigrationApiHandler api, FakeMigrationHub? hub = null)
    {
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ApiEndpoints:CustomerDbApi"] = "http://customerdb.test/",
            ["ApiEndpoints:SystemDbApi"] = "http://systemdb.test/",
        }).Build();
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSharedServices();
        services.AddDataMigrationPlugin(config);
        services.AddScoped<IMigrationAccessReader>(_ => reader);
        services.AddSingleton<IMigrationHubClient>(hub ?? new FakeMigrationHub());
        // Every client talks to the stand-in handler instead of the auth handlers and the network.
        services.PostConfigureAll<HttpClientFactoryOptions>(o =>
        {
            o.HttpMessageHandlerBuilderActions.Clear();
            o.HttpMessageHandlerBuilderActions.Add(b => b.PrimaryHandler = api);
        });
        return services.BuildServiceProvider();
    }
}

/// <summary>
/// Answers every table with the rows given for it, else one row holding only an office and a person
/// code; every other column is missing, as in an Access file of another version.
/// </summary>
internal sealed class AccessShapedReader : IMigrationAccessReader
{
    public Dictionary<string, DataTable> Tables { get; } = new();

    public Task<DataTable> ReadTableAsync(string dbName, string tableName, CancellationToken ct = default)
    {
        if (Tables.TryGetValue(tableName, out var given))
        {
            return Task.FromResult(given);
        }

        var table = new DataTable(tableName);
        table.Columns.Add("事業所コード");
        table.Columns.Add("個人コード");
        table.Rows.Add("000001", "0001");
        return Task.FromResult(table);
    }
}

/// <summary>
/// Stands in for the CustomerDb migration API and the SystemDb salary-item routes: records each call,
/// answers as the API does, and can hold uploads until released.
/// </summary>
internal sealed class MigrationApiHandler : HttpMessageHandler
{
    public static readonly Guid JobId = Guid.NewGuid();

    public ConcurrentQueue<(string Path, string Query, string Body)> Calls { get; } = new();
    /// <summary>SystemDb salary-item routes (last path segment) and their rows; any other is empty.</summary>
    public Dictionary<string, string> SystemDb { get; } = new();
    public string StatusJson { get; set; } = "null";
    public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
    /// <summary>When set, each upload waits for it (or for the request's cancellation).</summary>
    public TaskCompletionSource? UploadGate { get; set; }
    public TaskCompletionSource UploadStarted { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public IEnumerable<(string Path, string Query, string Body)> To(string route)
        => Calls.Where(c => c.Path.EndsWith(route, StringComparison.Ordinal));

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var path = request.RequestUri!.AbsolutePath;
        var body = request.Content is null ? "" : await request.Content.ReadAsStringAsync(ct);
        Calls.Enqueue((path, Uri.UnescapeDataString(request.RequestUri.Query), body));
        if (path.EndsWith("/upload", StringComparison.Ordinal))
        {
            UploadStarted.TrySetResult();
            if (UploadGate is { } gate)
            {
                await gate.Task.WaitAsync(ct);
            }
        }

        return path switch
        {
            _ when path.StartsWith("/api/system-db/", StringComparison.Ordinal) => Json(SystemDb.GetValueOrDefault(path.Split('/')[^1], "[]")),
            _ when path.EndsWith("/start", StringComparison.Ordinal) => Json($"{{\"jobId\":\"{JobId}\"}}"),
            _ when path.EndsWith("/import", StringComparison.Ordinal) => Json("{\"totalTables\":3}"),
            _ when path.EndsWith("/status", StringComparison.Ordinal) => new HttpResponseMessage(StatusCode) { Content = new StringContent(StatusJson) },
            _ when path.EndsWith("/verify/begin", StringComparison.Ordinal) => Json($"{{\"verifyJobId\":\"{JobId}\"}}"),
            _ when path.EndsWith("/verify/run", StringComparison.Ordinal) => Json("[{\"logicalTable\":\"事業所マスタ\",\"ok\":false,\"missing\":1}]"),
            _ => new HttpResponseMessage(HttpStatusCode.NoContent),
        };
    }

    private static HttpResponseMessage Json(string json) => new(HttpStatusCode.OK)
    {
        Content = new StringContent(json, Encoding.UTF8, "application/json"),
    };
}

/// <summary>The SignalR hub client, raised by the test instead of the server.</summary>
internal sealed class FakeMigrationHub : IMigrationHubClient
{
    public bool IsConnected => true;
    public event Action<MigrationStartedEvent>? OnStarted;
    public event Action<MigrationCancelledEvent>? OnCancelled { add { } remove { } }
    public event Action<MigrationProgressEvent>? OnProgress { add { } remove { } }
    public event Action<MigrationCompletedEvent>? OnCompleted;

    public void Started(Guid jobId) => OnStarted?.Invoke(new MigrationStartedEvent(jobId));
    public void Completed(Guid jobId, bool success) => OnCompleted?.Invoke(new MigrationCompletedEvent(jobId, success, success ? null : "取込エラー"));

    public Task ConnectAsync(CancellationToken ct = default) => Task.CompletedTask;
    public Task DisconnectAsync() => Task.CompletedTask;
    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
