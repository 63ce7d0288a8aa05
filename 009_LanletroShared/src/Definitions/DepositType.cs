/*
 * Maps deposit-type codes to display labels; Label scans All for the code and returns an empty
 * string when no entry matches, including null.
 */
namespace Lanletro.Shared.Definitions;

/// <summary>
/// 預金種別の定義。Type 値は 1=普通 / 2=当座。
/// </summary>
public static class DepositType
{
    public const string Usual = "1";
    public const string Current = "2";

    public static readonly IReadOnlyList<(string Code, string Label)> All =
        new (string Code, string Label)[] { (Usual, "普通"), (Current, "当座") };

    public static string Label(string code)
        => All.Where(x => x.Code == code).Select(x => x.Label).FirstOrDefault() ?? "";
}
