/*
 * Holds a PC key as a nullable string, carried in JSON as a bare string; there is no FromInput or
 * Empty, so FromRaw stores the value unchanged and default gives an unset key.
 */
using System.Text.Json.Serialization;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// PC 識別子（登録キー）。JSON・URL・ヘッダーでは素の文字列。
/// </summary>
[JsonConverter(typeof(CodeValueJsonConverter<PcKey>))]
public readonly record struct PcKey : ICodeValue<PcKey>
{
    private PcKey(string? value) => Value = value;

    /// <summary>値。未設定なら null。</summary>
    public string? Value { get; }

    string ICodeValue<PcKey>.Value => Value ?? "";

    public CodeState State => ValueObjectRules.StateOf(Value);

    public static PcKey FromRaw(string? value) => new(value);

    public static implicit operator string?(PcKey id) => id.Value;

    public override string ToString() => Value ?? "";
}
