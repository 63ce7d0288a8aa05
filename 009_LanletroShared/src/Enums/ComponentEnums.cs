// 部品のパラメータに使う列挙。部品と同じ名前空間に置く。

namespace Lanletro.Shared.Components.Toolbar
{
    /// <summary>一覧画面のモード。</summary>
    public enum NsListSelectMode
    {
        /// <summary>通常（行カーソルのみ。既定値）。</summary>
        None,
        /// <summary>一括編集。</summary>
        Bulk,
        /// <summary>
        /// Import, Export and Print have the values 2, 3 and 4. Inserting a member above them
        /// shifts their numbers and Invoice's.
        /// </summary>
        Import,
        Export,
        Print,
        /// <summary>請求書。</summary>
        Invoice,
    }
}

namespace Lanletro.Shared.Components.Loading
{
    /// <summary>NsLoading の見た目。</summary>
    public enum NsLoadingAppearance
    {
        /// <summary>部分的（背景なし。既定値）。</summary>
        Inline,
        /// <summary>画面を覆う。</summary>
        Fullscreen,
        /// <summary>中央カード。</summary>
        Card,
        /// <summary>ログイン画面用（ロゴ付き）。</summary>
        Branded,
    }
}

namespace Lanletro.Shared.Components.Layout
{
    /// <summary>NsErrorBoundary の置き場所。</summary>
    public enum NsErrorBoundaryPlacement
    {
        /// <summary>画面の一部（既定値）。</summary>
        Section,
        /// <summary>メインコンテンツ領域。</summary>
        MainContent,
        /// <summary>画面全体。</summary>
        TopLevel,
    }
}

namespace Lanletro.Shared.Components.Grid
{
    /// <summary>グリッド列の横位置。</summary>
    public enum NsGridAlign
    {
        /// <summary>左寄せ（既定値）。</summary>
        Left,
        /// <summary>
        /// Center and Right follow Left, which is the first member and so the value of an unset
        /// NsGridAlign.
        /// </summary>
        Center,
        Right,
    }
}

namespace Lanletro.Shared.Components.ContextMenu
{
    /// <summary>メニューを出すトリガー側の基準点。</summary>
    public enum ContextMenuTriggerPivot
    {
        /// <summary>
        /// The trigger side offers four pivots and ContextMenuAnchor offers three, and the two are
        /// separate enums. Trigger point and menu point are therefore chosen independently, and not
        /// every trigger pivot has a menu anchor of the same name.
        /// </summary>
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
    }

    /// <summary>メニュー側の基準点。</summary>
    public enum ContextMenuAnchor
    {
        TopLeft,
        BottomLeft,
        Right,
    }
}
