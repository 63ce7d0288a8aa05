namespace Lanletro.Shared.Help;

/// <summary>F-17: リンクの種類。</summary>
public enum HelpLinkKind
{
    /// <summary>外部 URL。</summary>
    Url,

    /// <summary>ローカルファイル (ホワイトリスト拡張子)。</summary>
    File,
}

/// <summary>
/// F-17: ヘルプコンテンツ本文を解析した結果の断片。
/// プレーンテキスト、または <c>[ラベル](遷移先)</c> 記法のリンク化済み断片を表す。
/// リンク化できなかったもの (危険と判定して拒否したもの) は
/// 文字通りプレーンテキスト断片として保持する。
/// </summary>
public sealed class HelpContentSegment
{
    private HelpContentSegment(string text, HelpLinkKind? linkKind, string? target)
    {
        Text = text;
        LinkKind = linkKind;
        Target = target;
    }

    /// <summary>表示テキスト (リンクの場合はラベル)。</summary>
    public string Text { get; }

    /// <summary>リンク種別。null の場合は単なるプレーンテキスト。</summary>
    public HelpLinkKind? LinkKind { get; }

    /// <summary>リンク先 (<see cref="LinkKind"/> が非 null の場合のみ) URL または解決済みファイルパス。</summary>
    public string? Target { get; }

    /// <summary>リンク断片であるか。</summary>
    public bool IsLink => LinkKind is not null;

    /// <summary>
    /// A plain segment always has a null kind and a null target, so IsLink is false.
    /// </summary>
    public static HelpContentSegment PlainText(string text) => new(text, null, null);

    /// <summary>
    /// For a file link the target is the path already joined with the help directory.
    /// </summary>
    public static HelpContentSegment Link(string text, HelpLinkKind kind, string target) => new(text, kind, target);
}
