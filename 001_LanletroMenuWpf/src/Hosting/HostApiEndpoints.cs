using System;
using Microsoft.Extensions.Configuration;

namespace Lanletro.Menu.Wpf.Hosting;

/// <summary>
/// ホストが利用するAPI URLのセット。
/// appsettings.json の ApiEndpoints セクションから読み、必須キーが欠けていれば例外とする。
/// </summary>
internal sealed record HostApiEndpoints(string SystemDb, string CustomerDb, string MailOtp)
{
    /// <summary>
    /// Reads each URL by its colon-separated configuration path and checks the keys in order, so if
    /// several are missing, only the first one (SystemDbApi, then CustomerDbApi, then MailOtpApi)
    /// is reported.
    /// </summary>
    internal static HostApiEndpoints Resolve(IConfiguration configuration)
    {
        // The indexer yields null for an absent key, and the null-coalescing throw turns that into
        // an error that names the key.
        var systemDb = configuration["ApiEndpoints:SystemDbApi"]
            ?? throw new InvalidOperationException("ApiEndpoints:SystemDbApi が未設定です");
        var customerDb = configuration["ApiEndpoints:CustomerDbApi"]
            ?? throw new InvalidOperationException("ApiEndpoints:CustomerDbApi が未設定です");
        var mailOtp = configuration["ApiEndpoints:MailOtpApi"]
            ?? throw new InvalidOperationException("ApiEndpoints:MailOtpApi が未設定です");
        // The arguments follow the record's positional order.
        return new HostApiEndpoints(systemDb, customerDb, mailOtp);
    }
}
