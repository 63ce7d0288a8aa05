using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Lanletro.Shared.Components.Loading;

public partial class NsProgressBar : ComponentBase
{
    /// <summary>表示メッセージ（例: 「スキャン中…」「ファイル保存中…」など）</summary>
    [Parameter]
    public string? Message { get; set; }

    /// <summary>現在の進行件数。<see cref="Total"/> と併用して進捗率を表示する。</summary>
    [Parameter]
    public int? Current { get; set; }

    /// <summary>総件数（分母）。</summary>
    [Parameter]
    public int? Total { get; set; }

    /// <summary>
    /// 件数不決定のときはスライダー風（折り返しのように左右に動く）インジケータ。
    /// <para>
    /// <see cref="Total"/> が null / 未設定 または <see cref="Indeterminate"/> が true のときに描画する。
    /// </para>
    /// </summary>
    [Parameter]
    public bool Indeterminate { get; set; }

    /// <summary>件数がある場合（<see cref="HasCount"/>）に「N 件 / M 件 処理しました」を表示する。</summary>
    [Parameter]
    public bool ShowCountText { get; set; }

    /// <summary>最後のターゲット名等（例: 2026/05/xx_ディレクトリ名、ファイル名）</summary>
    [Parameter]
    public string? TargetLabel { get; set; }

    /// <summary>プログレスバーの色</summary>
    [Parameter]
    public MudBlazor.Color Color { get; set; } = MudBlazor.Color.Primary;

    /// <summary>バーに付与する CSS クラス（高さ調整など）</summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// A missing, zero or negative total has no usable denominator, so the bar stays indeterminate
    /// whatever Indeterminate says.
    /// </summary>
    private bool IsIndeterminate => Indeterminate || Total is null or <= 0;

    /// <summary>
    /// For example, Current 3 of Total 12 gives 25. A null Current counts as 0, and values past the
    /// total or below zero are clamped to 0 to 100.
    /// </summary>
    private double Percent => Total is null or <= 0 ? 0 : Math.Clamp((double)(Current ?? 0) / Total.Value * 100.0, 0, 100);

    /// <summary>
    /// The count text needs both numbers and a positive total. A Current of 0 still counts.
    /// </summary>
    private bool HasCount => Current is not null && Total is not null and > 0;
}
