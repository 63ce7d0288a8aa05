using Lanletro.Shared.Enums;
using Lanletro.Shared.Models;

namespace Lanletro.Domain.Home.Features.Menu;

/// <summary>
/// Home メニュー Feature のドメインルート。
/// 表示種別・表示順 (DisplayNumber) と配下のカテゴリ一覧を保持する。
/// </summary>
public record HomeMenuDomain(
    string DomainId,
    string Title,
    IconKey IconKey,
    bool Visible,
    HomeMenuDisplayType DisplayType,
    IReadOnlyList<HomeMenuCategory> Categories,
    int DisplayNumber = 0);

/// <summary>
/// メニュードメイン配下のカテゴリ。
/// </summary>
public record HomeMenuCategory(
    string CategoryId,
    string Title,
    IReadOnlyList<MenuItem> Items);
