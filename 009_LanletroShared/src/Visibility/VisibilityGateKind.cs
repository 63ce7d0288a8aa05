namespace Lanletro.Shared.Visibility;

/// <summary>
/// Conditional removes content from rendering, while Disabled keeps it rendered but inert.
/// </summary>
public enum VisibilityGateKind
{
    /// <summary>条件付きレンダリング。true でコンテンツを表示し false で非表示</summary>
    Conditional,
    /// <summary>無効化表示。IsDisabled=false で操作可能、IsDisabled=true で無効化表示。</summary>
    Disabled
}
