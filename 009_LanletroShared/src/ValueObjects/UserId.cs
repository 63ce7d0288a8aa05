/*
 * Holds a user ID as a nullable string, carried in JSON as a bare string; it has no FromInput or
 * Empty, and FromRaw keeps the value unchanged, so no normalization happens.
 */
using System.Text.Json.Serialization;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// ユーザー ID（Entra の oid 等）。スタブでは "local-user" のような GUID でない値も取る。JSON・URL・ヘッダーでは素の文字列。
/// </summary>
[JsonConverter(typeof(CodeValueJsonConverter<UserId>))]
public readonly record struct UserId : ICodeValue<UserId>
{
    private UserId(string? value) => Value = value;

    /// <summary>値。未設定なら null。</summary>
    public string? Value { get; }

    string ICodeValue<UserId>.Value => Value ?? "";

    public CodeState State => ValueObjectRules.StateOf(Value);

    public static UserId FromRaw(string? value) => new(value);

    public static implicit operator string?(UserId id) => id.Value;

    public override string ToString() => Value ?? "";
}
