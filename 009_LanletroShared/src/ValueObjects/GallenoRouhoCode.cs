/*
 * Code value whose FromInput calls ValueObjectRules.Canonical with 2. Per the type's doc, this
 * trims and narrows the text and zero-pads digits to two places, so "1" becomes "01". FromRaw
 * stores text untouched, and Empty is the default with a null Value.
 */
using System.Text.Json.Serialization;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 事業所労保コード。JSON・URL では素の文字列。入力値の正規形はトリム・半角化し、数字は 2 桁ゼロ詰めした表記。
/// </summary>
[JsonConverter(typeof(CodeValueJsonConverter<GallenoRouhoCode>))]
public readonly record struct GallenoRouhoCode : ICanonicalizableCode<GallenoRouhoCode>
{
    private GallenoRouhoCode(string? value) => Value = value;

    /// <summary>コード値。未設定なら null。</summary>
    public string? Value { get; }

    /// <summary>
    /// A null Value appears as "" through the interface.
    /// </summary>
    string ICodeValue<GallenoRouhoCode>.Value => Value ?? "";

    public CodeState State => ValueObjectRules.StateOf(Value);

    /// <summary>コードなし（未設定。新規登録の入口）。</summary>
    public static GallenoRouhoCode Empty => default;

    public static GallenoRouhoCode FromRaw(string? value) => new(value);

    public static GallenoRouhoCode FromInput(string? input) => new(ValueObjectRules.Canonical(input, 2));

    public static implicit operator string?(GallenoRouhoCode code) => code.Value;

    public override string ToString() => Value ?? "";
}
