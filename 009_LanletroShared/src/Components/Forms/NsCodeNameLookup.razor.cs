using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lanletro.Shared.Enums;

namespace Lanletro.Shared.Components.Forms;

/// <summary>
/// NsCodeNameLookup Component
///
/// 概要:
/// - backoffice で繰り返されていた「6桁コードと [検索] ボタンと名称表示」を統一する汎用コンポーネント
/// - 名称解決はコードごとに異なるため、利用側が Func&lt;string, string&gt; NameOf を注入する
/// - 準拠: application-simple-design.md 7.1 共通部品の標準形
///         安定した小スコープ部品のためスタック正本 (ns-code-name-lookup.md) は作成しない (title.md)
/// </summary>
public partial class NsCodeNameLookup : ComponentBase
{
    //-----------------------------------------------------------------------
    // パラメータ
    //-----------------------------------------------------------------------
    #region パラメータ
    /// <summary>コード値 (空文字もあり得る)。未指定 / null いずれも空白扱い。</summary>
    [Parameter]
    public string? Value { get; set; }

    [Parameter]
    public EventCallback<string?> ValueChanged { get; set; }

    /// <summary>
    /// 名称表示の描画時に呼ばれる、コード → 名称解決。
    /// 返り値が空文字 / null のとき名称領域は空白となる。本コンポーネント自身は名称表を持たない (利用側責任)。
    /// </summary>
    [Parameter]
    public Func<string, string> NameOf { get; set; } = _ => string.Empty;

    /// <summary>[検索] ボタン押下時に発火する EventCallback。</summary>
    [Parameter]
    public EventCallback OnSearch { get; set; }

    /// <summary>
    /// Digits-only input is on by default, unlike NsCodeBox.
    /// </summary>
    [Parameter]
    public bool DigitsOnly { get; set; } = true;

    [Parameter]
    public string SearchText { get; set; } = "検索";

    /// <summary>
    /// コード箇所の幅。NsTextBox の Width へそのまま渡す。
    /// </summary>
    [Parameter]
    public string? CodeWidth { get; set; }

    [Parameter]
    public int CodeMaxLength { get; set; } = 10;

    /// <summary>渡された場合はコード箇所と [検索] ボタンを Disabled にする。</summary>
    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public bool ReadOnly { get; set; }

    /// <summary>
    /// 現在の Value から解決した名称。Value が空、または解決結果が null のときは空文字。
    /// </summary>
    private string ResolvedName
    {
        get
        {
            // NameOf is never called for a null or empty code.
            if (string.IsNullOrEmpty(Value))
                return string.Empty;
            // ?? also covers a resolver that returns null despite its non-nullable signature.
            return NameOf(Value) ?? string.Empty;
        }
    }

    /// <summary>
    /// NsTextBox の ValueChanged に対応する経路。
    /// null は空文字に正規化して Value に反映し、ValueChanged へ通知する。
    /// </summary>
    private Task OnCodeChanged(string? raw)
    {
        var normalized = raw ?? string.Empty;
        // Value is set locally so the resolved name updates even before the parent re-renders.
        Value = normalized;
        return ValueChanged.InvokeAsync(normalized);
    }
    #endregion
}
