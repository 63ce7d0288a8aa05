using Lanletro.Shared.Enums;

namespace Lanletro.Shared.Models;

/// <summary>
/// メニュー項目 1 件の定義（起動種別・項目 ID・表示名・起動先・起動引数・ドメイン・カテゴリ）。
/// SequenceNumber はメニュー画面に並べた順番（1 始まり）。
/// </summary>
public record MenuItem(
    MenuActionType ActionType,
    string MenuId,
    string Name,
    string Destination,
    string? Arguments,
    string DomainId,
    string CategoryId)
{
    public int SequenceNumber { get; init; }
}
