/*
 * Wraps the customer ID string without validation. FromRaw accepts any value, including null, and
 * Empty is the default with a null Value. The JSON converter and the implicit string conversion
 * expose the raw text.
 */
using System.Text.Json.Serialization;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 顧客 ID（契約番号）。JSON・URL・ヘッダーでは素の文字列。
/// </summary>
[JsonConverter(typeof(CodeValueJsonConverter<CustomerId>))]
public readonly record struct CustomerId : ICodeValue<CustomerId>
{
    private CustomerId(string? value) => Value = value;

    /// <summary>値。未設定なら null。</summary>
    public string? Value { get; }

    /// <summary>
    /// The interface sees a null Value as "", for callers that need a non-null string.
    /// </summary>
    string ICodeValue<CustomerId>.Value => Value ?? "";

    public CodeState State => ValueObjectRules.StateOf(Value);

    /// <summary>未設定（セッション確立前）。</summary>
    public static CustomerId Empty => default;

    public static CustomerId FromRaw(string? value) => new(value);

    public static implicit operator string?(CustomerId id) => id.Value;

    public override string ToString() => Value ?? "";
}
