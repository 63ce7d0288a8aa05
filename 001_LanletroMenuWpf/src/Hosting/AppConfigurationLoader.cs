/*
 * Adds the embedded appsettings.json to the configuration and, when Auth:UseLocalApi is true, lays
 * local API addresses over the normal ones. If the resource is missing, Load adds nothing.
 * ApplyLocalApiOverride has to run after Load because it reads keys that Load supplies.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Serilog;

namespace Lanletro.Menu.Wpf.Hosting;

/// <summary>
/// 構成(appsettings) の読み込みを担う内部クラス。
/// </summary>
internal static class AppConfigurationLoader
{
    /// <summary>
    /// 構成ファイル(appsettings) を読み込む
    /// embedded resource から構成を読み込む。
    /// ファイル配置への依存を廃止し、実行ファイル1つでの配布を成立させる
    /// </summary>
    internal static void Load(ConfigurationManager configuration)
    {
        using var stream = Assembly.GetExecutingAssembly()
            .GetManifestResourceStream("Lanletro.Menu.Wpf.appsettings.json");
        if (stream is not null)
        {
            configuration.AddJsonStream(stream);
        }
    }

    /// <summary>
    /// ローカル検証時のみ Auth:UseLocalApi=true でローカル配備API(ApiEndpoints の *Local)に接続先を上書きする。
    /// 通常の環境では既定値のまま使用する
    /// </summary>
    internal static void ApplyLocalApiOverride(ConfigurationManager configuration)
    {
        if (!configuration.GetValue<bool>("Auth:UseLocalApi"))
        {
            return;
        }

        var endpointsSection = configuration.GetSection("ApiEndpoints");
        var overrides = new Dictionary<string, string?>();
        // For example, a non-empty ApiEndpoints:SystemDbApiLocal becomes ApiEndpoints:SystemDbApi.
        // An empty or missing *Local key leaves that endpoint unchanged.
        foreach (var key in new[] { "SystemDbApi", "CustomerDbApi", "MailOtpApi" })
        {
            var value = endpointsSection[key + "Local"];
            if (!string.IsNullOrEmpty(value))
            {
                overrides["ApiEndpoints:" + key] = value;
            }
        }

        if (overrides.Count > 0)
        {
            // The in-memory source is added last, so its keys override the JSON values for the
            // same keys.
            configuration.AddInMemoryCollection(overrides);
        }
    }
}
