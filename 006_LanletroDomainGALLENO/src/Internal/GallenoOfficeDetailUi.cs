namespace Lanletro.Domain.GALLENO.Internal {
/// <summary>事業所詳細(親子画面共通)のセクション見出し UI 定数 (DESIGN_SYSTEM §5.6)。</summary>
internal static class GallenoOfficeDetailUi
{
    /// <summary>行追加 + ボタン幅。事業所詳細画面と子セクションの見出し装飾帯の
    /// 幅を揃えるための定数。</summary>
    public const string SectionAddButtonWidth = "5rem";
}
}
