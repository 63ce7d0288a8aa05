/*
 * Supplies ModeDefs for the toolbar's mode buttons: Import and Export only, each with its label
 * and icon.
 */
using Lanletro.Shared.Components.Toolbar;
using Lanletro.Shared.Enums;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>
/// 取引銀行一覧のツールバーモード定義。
/// </summary>
public partial class GallenoNsj006Page
{
    private static readonly NsModeDefinition<NsListSelectMode>[] ModeDefs =
    [
        new(NsListSelectMode.Import, "インポート", IconKey.Import),
        new(NsListSelectMode.Export, "エクスポート", IconKey.Export),
    ];
}
