namespace Lanletro.Shared.SubWindows;

/// <summary>
/// 子ウィンドウのクライアント領域の最小サイズを宣言する属性。<br/>
/// 宣言の無いウィンドウには <see cref="SubWindowMinSizeResolver"/> の既定値が適用される。
/// </summary>
/// <param name="width">クライアント領域の最小幅。</param>
/// <param name="height">クライアント領域の最小高さ。</param>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
public sealed class SubWindowMinSizeAttribute(double width, double height) : System.Attribute
{
    /// <summary>クライアント領域の最小幅。</summary>
    public double Width { get; } = width;

    /// <summary>クライアント領域の最小高さ。</summary>
    public double Height { get; } = height;
}


/// <summary>
/// 最小サイズの解決規則を保持し、Windows 固有型に依存しない層へ寄せた純粋ロジック。
/// 宣言はクライアント領域の寸法として持ち、解決時にだけ外枠の寸法へ変換する。
/// </summary>
public static class SubWindowMinSizeResolver
{
    /// <summary>未宣言ウィンドウに適用するクライアント領域の最小幅。</summary>
    public const double DefaultClientWidth = 320d;

    /// <summary>未宣言ウィンドウに適用するクライアント領域の最小高さ。</summary>
    public const double DefaultClientHeight = 360d;

    /// <summary>
    /// 論理ピクセルによる宣言を、与えられた倍率と枠の寸法で外枠サイズへ解決する。
    /// </summary>
    /// <param name="declared">宣言属性。未宣言なら null。</param>
    /// <param name="scale">画面倍率。0 以下または NaN の場合は 1 として扱う。</param>
    /// <param name="chromeWidth">外枠から見たクライアント領域の不足幅。</param>
    /// <param name="chromeHeight">外枠から見たクライアント領域の不足高さ。</param>
    public static (double Width, double Height) Resolve(
        SubWindowMinSizeAttribute? declared,
        double scale,
        double chromeWidth,
        double chromeHeight)
    {
        // NaN fails every comparison, so the explicit check only documents intent. A scale of 0, a
        // negative scale or NaN all become 1.
        var normalized = scale > 0 && !double.IsNaN(scale) ? scale : 1d;
        // A declared width of 0 or below falls back to the default, so an attribute like (0, 500)
        // overrides only the height.
        var clientWidth = declared is { Width: > 0 } ? declared.Width : DefaultClientWidth;
        var clientHeight = declared is { Height: > 0 } ? declared.Height : DefaultClientHeight;
        // The scale applies to the client size only, and the chrome is added unscaled. For
        // example, 320 × 1.5 + 16 = 496.
        return (clientWidth * normalized + chromeWidth, clientHeight * normalized + chromeHeight);
    }
}


/// <summary>
/// 再アクティブ化した子ウィンドウの通知を出さないためのオプトアウト属性。<br/>
/// 宣言した画面は <see cref="SubWindowOpenOutcome.ReactivatedQuietly"/> を受け取る。
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
public sealed class SubWindowNoReactivationNoticeAttribute : System.Attribute
{
}
