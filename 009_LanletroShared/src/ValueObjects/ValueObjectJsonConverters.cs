/*
 * Two generic converters let the sequence and code value objects appear in JSON as a bare number
 * or string, including as dictionary keys, by calling the type's static FromRaw on read and its
 * Value on write; reading never normalizes.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// SEQ 型 ValueObject を素の数値として JSON に読み書きする（DTO・JSInvokable 引数・辞書キー）。
/// null は <c>default</c>（未指定）として読む。
/// </summary>
public sealed class SeqValueJsonConverter<T> : JsonConverter<T> where T : struct, ISeqValue<T>
{
    /// <summary>
    /// A JSON null reads as default; a non-number token or a number outside int range makes
    /// GetInt32 throw.
    /// </summary>
    public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => reader.TokenType == JsonTokenType.Null ? default : T.FromRaw(reader.GetInt32());

    /// <summary>
    /// Unset is written as 0, not null, and reads back through FromRaw(0).
    /// </summary>
    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        => writer.WriteNumberValue(value.Value);

    /// <summary>
    /// Keys must be invariant-culture integer text; int.Parse throws on anything else.
    /// </summary>
    public override T ReadAsPropertyName(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => T.FromRaw(int.Parse(reader.GetString()!, System.Globalization.CultureInfo.InvariantCulture));

    public override void WriteAsPropertyName(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        => writer.WritePropertyName(value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
}

/// <summary>
/// コード・識別子型 ValueObject を素の文字列として JSON に読み書きする。
/// 未設定（<see cref="CodeState.Null"/>）は JSON の null と相互に変換する。
/// </summary>
public sealed class CodeValueJsonConverter<T> : JsonConverter<T> where T : struct, ICodeValue<T>
{
    public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => reader.TokenType == JsonTokenType.Null ? default : T.FromRaw(reader.GetString()!);

    /// <summary>
    /// Because T is known only through ICodeValue&lt;T&gt;, value.Value is the interface property,
    /// which gives "" for a null code, so the State check alone decides whether null is written.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
    {
        if (value.State == CodeState.Null) writer.WriteNullValue();
        else writer.WriteStringValue(value.Value);
    }

    public override T ReadAsPropertyName(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => T.FromRaw(reader.GetString()!);

    /// <summary>
    /// An unset code gives "" through the interface, so it is written as an empty key.
    /// </summary>
    public override void WriteAsPropertyName(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        => writer.WritePropertyName(value.Value);
}
