using Lanletro.Shared.Components.Toolbar;
using Lanletro.Shared.Enums;

namespace Lanletro.Domain.GALLENO.Components.MasterList;

/// <summary>
/// 事業場マスタ一覧の取得種別（切替ボタン）の共通定義。
/// 既定の取得種別ボタン構成を提供する。
/// </summary>
public static class GallenoMasterListModes
{
    /// <summary>既定の取得種別ボタン定義。</summary>
    public static readonly NsModeDefinition<GallenoMasterListMode>[] Default =
    {
        new(GallenoMasterListMode.Import, "インポート", IconKey.Import),
        new(GallenoMasterListMode.Export, "エクスポート", IconKey.Export)
    };
}
