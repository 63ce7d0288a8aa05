using Microsoft.AspNetCore.Http.Connections.Client;

namespace Lanletro.Domain.DataMigration.Services;

/// <summary>
/// CustomerDbApi 向け SignalR 接続時の <see cref="HttpConnectionOptions"/> デリゲート。
/// DI で <see cref="MigrationHubClient"/> に注入するために使用します。
/// </summary>
public sealed class MigrationHubTransportOptions
{
    /// <summary>
    /// When this is null, the SignalR defaults are used.
    /// </summary>
    public Action<HttpConnectionOptions>? Configure { get; set; }
}
