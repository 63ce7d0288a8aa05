/*
 * Holds a union sequence number and its SeqState, carried in JSON as a bare number.
 */
using System.Text.Json.Serialization;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 事務組合SEQ。JSON・URL では素の数値。
/// </summary>
[JsonConverter(typeof(SeqValueJsonConverter<JimuUnionSeq>))]
public readonly record struct JimuUnionSeq : ISeqValue<JimuUnionSeq>
{
    /// <summary>
    /// Existing sets Persisted without looking at the sign of the value, while FromRaw derives the
    /// state from the number.
    /// </summary>
    private JimuUnionSeq(int value, SeqState state) => (Value, State) = (value, state);

    public int Value { get; }

    public SeqState State { get; }

    /// <summary>未指定（<c>default</c>）。</summary>
    public static JimuUnionSeq Unset => default;

    /// <summary>永続化済みの SEQ。</summary>
    public static JimuUnionSeq Existing(int value) => new(value, SeqState.Persisted);

    /// <summary>生値から復元する（正=永続化済み、負=採番待ち、0=未指定）。</summary>
    public static JimuUnionSeq FromRaw(int value) => new(value, ValueObjectRules.StateOf(value));

    /// <summary>
    /// Explicit, so getting the raw int takes a visible cast.
    /// </summary>
    public static explicit operator int(JimuUnionSeq seq) => seq.Value;

    public override string ToString() => Value.ToString();
}
