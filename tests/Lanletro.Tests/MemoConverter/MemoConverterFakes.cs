/*
 * RecordingMemoServer is plugged in as the HTTP handler for the memo client. It stores each
 * request's path and body, then answers either 500 or a JSON memoId. IniFolderLegacySystem gives
 * the converter a help folder and reads INI values from Shift_JIS files there. Its other members
 * return fixed values. Tests write their INI files with the same ShiftJis encoding, so text
 * round-trips.
 */
using System.Net;
using System.Text;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Tests.MemoConverter;

/// <summary>Stands in for the memo API server: records each request and answers with a new memo id.</summary>
internal sealed class RecordingMemoServer : HttpMessageHandler
{
    /// <summary>
    /// Requests are kept in arrival order, so an index is a send order.
    /// </summary>
    public List<(string PathAndQuery, string Body)> Requests { get; } = new();
    /// <summary>
    /// A predicate on the request body picks which requests fail; by default none do.
    /// </summary>
    public Func<string, bool> Fails { get; set; } = _ => false;

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var body = await request.Content!.ReadAsStringAsync(ct);
        // The request is recorded before any answer, so refused requests are counted too.
        Requests.Add((request.RequestUri!.PathAndQuery, body));
        // memoId is the count after recording: the first request gets 1 and the third gets 3, even
        // if the second failed.
        return Fails(body)
            ? new HttpResponseMessage(HttpStatusCode.InternalServerError)
            : new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent($"{{\"memoId\":{Requests.Count}}}", Encoding.UTF8, "application/json") };
    }
}

/// <summary>
/// The legacy settings with a help folder of the test's own: INI values are read from Shift_JIS files,
/// as the Windows profile API reads them on a Japanese system.
/// </summary>
internal sealed class IniFolderLegacySystem(string helpDirectory) : ILegacySystemService
{
    public static readonly Encoding ShiftJis = GetShiftJis();

    private static Encoding GetShiftJis()
    {
        // Shift_JIS is only available after the code pages provider is registered, so registration
        // must come before GetEncoding.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        return Encoding.GetEncoding("shift_jis");
    }

    public string HelpDirectory => helpDirectory;

    /// <summary>
    /// A header line switches the current section. Other lines are split at the first '=' only, so
    /// a value may itself contain '='. The section and key match case-insensitively, the first
    /// match wins, and the result is "" when nothing matches.
    /// </summary>
    public string GetIniValue(string filePath, string section, string key)
    {
        var current = "";
        foreach (var line in File.ReadAllLines(filePath, ShiftJis))
        {
            if (line.StartsWith('[')) current = line.Trim('[', ']');
            else if (current.Equals(section, StringComparison.OrdinalIgnoreCase) && line.Split('=', 2) is [var k, var v]
                     && k.Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                return v.Trim();
        }
        return "";
    }

    public string Validate() => "";
    public string AspFlg => "0";
    public bool IsAsp => false;
    public CustomerId CustomerId => CustomerId.FromRaw("");
    public string MicrosoftEntraId => "";
    public string AccessToken => "";
    public string ApliDirectory => "";
    public string SettingDirectory => "";
    public string DataDirectory => "";
    public string FormDirectory => "";
    public string Edition => "";
    public bool IsDemoMode => false;
    public string Galleno => "";
    public string Version => "";
    public string DateCheck => "1";
    public string ExpirationDate => "";
    public string AspUserName => "";
    public string ClientPcName => "";
    public string ApiWebUrl => "";
    public string Kijunbi => "";
    public DateFormat DateFormat => DateFormat.Wareki;
    public bool HasCustomerSpecificMenu(CustomerId customerId) => false;
    public string GetCustomerSpecificMenuName(CustomerId customerId) => "";
    public string GetRdpUserName() => "";
}
