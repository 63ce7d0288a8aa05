namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 適格請求書発行事業者の登録番号（"T" + 法人番号 13 桁）。画面・保存は "T" を除いた数字で持つ。
/// </summary>
public static class InvoiceRegistrationNumberRules
{
    /// <summary>先頭の "T"（小文字も）を除く。null は null のまま。</summary>
    public static string? StripTPrefix(string? value)
        => value is { Length: > 0 } && (value[0] == 'T' || value[0] == 't') ? value[1..] : value;
}
