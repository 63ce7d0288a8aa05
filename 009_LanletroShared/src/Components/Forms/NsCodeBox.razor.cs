using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Inputs;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Components.Forms;

/// <summary>
/// NsCodeBox Component
///
/// 概要:
/// - 規範正規化済み code 値 ValueObject (TCode : struct, ICanonicalizableCode&lt;TCode&gt;) を箱詰めし、利用側の画面コード下請けを解消する
/// - 準拠: application-simple-design.md セクション 7.1 共通部品の標準形 (NsXxx 接頭辞)
///
/// 主な仕様:
/// - Value / ValueChanged (TCode / EventCallback&lt;TCode&gt;): コード値 ValueObject と双方向バインド
/// - ドラフト文字列 _buffer は handoff を「自画面 Value 更新」の一種として扱い、不一致のたびに上書きする
/// - 確定 (Enter / blur) 時に Value / ValueChanged に反映する
/// - DigitsOnly / InputFilter / ImeMode / LengthMode / MaxLength: NsTextBox へ透過する入力制御と文字数上限
/// - Tooltip / Highlight / CustomErrorText / CustomErrorTexts / CollapseErrors:
///   NsTextBox へ透過する利用側補助
/// - 画面コードから派生する表示値 (コード名称の逆引き) は本コンポーネントの責任外
/// </summary>
public partial class NsCodeBox<TCode> : ComponentBase
    where TCode : struct, ICanonicalizableCode<TCode>
{
    //-----------------------------------------------------------------------
    // 画面設計適用要約 (simple-design.md 適用要約記入テンプレート 12 項目 / title.md -003 必須セクション)
    //   1) ValueObject/DTO — Value (TCode : struct, ICanonicalizableCode<TCode>) / ValueChanged (EventCallback<TCode>)。
    //      ドラフト文字列 _buffer は handoff を「自画面 Value 更新」の一種として扱い、
    //      不一致のたびに上書きする。
    //      画面コードから派生する表示値は利用側責任
    //   2) 状態遷移・イベント — Enter / blur で確定する。
    //      Tooltip / Highlight / CustomErrorText / CustomErrorTexts / CollapseErrors は NsTextBox へ透過する。
    //      OnInput / OnBlurred / OnKeyDown は NsTextBox のイベント処理後に透過
    //   3) テスト観点 — title.md FE-CB テスト観点表に従う。
    //      OnParametersSet は Value が前回値と等しければ短絡し、異なれば _buffer を上書きする handoff となる
    //   4) 例外境界 — なし
    //-----------------------------------------------------------------------

    //-----------------------------------------------------------------------
    // パラメータ
    //-----------------------------------------------------------------------
    #region コンポーネントパラメータ (Value / ValueChanged)
    /// <summary>コード値 ValueObject。利用側の @bind-Value を受ける。</summary>
    [Parameter]
    public TCode Value { get; set; }

    /// <summary>確定時 (Enter / blur) に確定した値を受け取る。</summary>
    [Parameter]
    public EventCallback<TCode> ValueChanged { get; set; }
    #endregion

    #region コンポーネントパラメータ (透過)
    /// <summary>NsTextBox の入力変更ごとに発火する入力通知。</summary>
    [Parameter]
    public EventCallback OnInput { get; set; }

    [Parameter]
    public string Label { get; set; } = "";

    [Parameter]
    public string? Placeholder { get; set; }

    [Parameter]
    public string? Width { get; set; }

    /// <summary>
    /// This is a large default cap, passed unchanged to NsTextBox; callers set the real code length
    /// here.
    /// </summary>
    [Parameter]
    public int MaxLength { get; set; } = 524288;

    [Parameter]
    public NsTextLengthMode LengthMode { get; set; }

    [Parameter]
    public ImeMode ImeMode { get; set; }

    [Parameter]
    public bool DigitsOnly { get; set; } = false;

    [Parameter]
    public NsInputFilter InputFilter { get; set; }

    [Parameter]
    public bool Required { get; set; } = false;

    [Parameter]
    public bool Disabled { get; set; } = false;

    [Parameter]
    public bool ReadOnly { get; set; } = false;

    /// <summary>
    /// Unlike the other flags, Highlight defaults to true.
    /// </summary>
    [Parameter]
    public bool Highlight { get; set; } = true;

    [Parameter]
    public bool Clearable { get; set; } = false;

    [Parameter]
    public string? Tooltip { get; set; }

    [Parameter]
    public string Annotation { get; set; } = "";

    [Parameter]
    public string? CustomErrorText { get; set; }

    [Parameter]
    public IEnumerable<string>? CustomErrorTexts { get; set; }

    [Parameter]
    public bool CollapseErrors { get; set; } = false;

    [Parameter]
    public bool HideErrorText { get; set; } = false;

    [Parameter]
    public string? Style { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? TestId { get; set; }

    /// <summary>NsTextBox へ透過するキー押下 (Enter で確定を兼ねる)。</summary>
    [Parameter]
    public EventCallback<KeyboardEventArgs> OnKeyDown { get; set; }

    /// <summary>NsTextBox の blur 通知。Value 確定 ( ValueChanged ) の後に発火して透過する。</summary>
    [Parameter]
    public EventCallback OnBlurred { get; set; }
    #endregion

    #region render
    // ドラフト文字列 _buffer を TextBox の Value に渡し、3 種のイベントを捕獲して処理に渡す。
    // OnBufferChanged はキー入力ごとに _buffer を更新し OnInput を発火するのみ (Value / ValueChanged には触れない)。
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<NsTextBox>(0);
        // The inner box shows the draft _buffer, not Value, so typing does not change Value until
        // a commit.
        __builder.AddComponentParameter(1, "Value", _buffer);
        // Each keystroke only updates the draft and raises OnInput.
        __builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, OnBufferChanged));
        // On blur, the value is committed first and OnBlurred is forwarded afterwards.
        __builder.AddComponentParameter(3, "OnBlurred", EventCallback.Factory.Create(this, OnInnerBlurred));
        // Enter commits before the key is forwarded to the caller's OnKeyDown.
        __builder.AddComponentParameter(4, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnInnerKeyDown));
        __builder.AddComponentParameter(5, "Label", Label);
        __builder.AddComponentParameter(6, "Placeholder", Placeholder);
        __builder.AddComponentParameter(7, "Width", Width);
        __builder.AddComponentParameter(8, "MaxLength", MaxLength);
        __builder.AddComponentParameter(9, "LengthMode", LengthMode);
        __builder.AddComponentParameter(10, "ImeMode", ImeMode);
        __builder.AddComponentParameter(11, "DigitsOnly", DigitsOnly);
        __builder.AddComponentParameter(12, "InputFilter", InputFilter);
        __builder.AddComponentParameter(13, "Required", Required);
        __builder.AddComponentParameter(14, "Disabled", Disabled);
        __builder.AddComponentParameter(15, "ReadOnly", ReadOnly);
        __builder.AddComponentParameter(16, "Highlight", Highlight);
        __builder.AddComponentParameter(17, "Clearable", Clearable);
        __builder.AddComponentParameter(18, "Tooltip", Tooltip);
        __builder.AddComponentParameter(19, "Annotation", Annotation);
        __builder.AddComponentParameter(20, "CustomErrorText", CustomErrorText);
        __builder.AddComponentParameter(21, "CustomErrorTexts", CustomErrorTexts);
        __builder.AddComponentParameter(22, "CollapseErrors", CollapseErrors);
        __builder.AddComponentParameter(23, "HideErrorText", HideErrorText);
        __builder.AddComponentParameter(24, "Style", Style);
        __builder.AddComponentParameter(25, "Class", Class);
        __builder.AddComponentParameter(26, "TestId", TestId);
        __builder.CloseComponent();
    }
    #endregion
}
