namespace Lanletro.Domain.Home.Features.Memo;

/// <summary>
/// 繰返し設定プルダウンの 1 項目。Key は "none" / "daily" / "weekly" / "monthly" / "yearly" の定型、
/// カスタム設定を開く "custom"、カスタム設定の確定結果 "custom_result" のいずれか。
/// </summary>
public record RepeatOption(string Key, string Label);
