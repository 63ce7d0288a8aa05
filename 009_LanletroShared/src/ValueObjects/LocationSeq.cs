/*
 * Holds a location sequence number with its SeqState, carried in JSON as a bare number; unlike the
 * other sequence types alongside it, it can be built directly in the Provisional state.
 */
using System.Text.Json.Serialization;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 事業場SEQ。JSON・URL では素の数値。
/// </summary>
[JsonConverter(typeof(SeqValueJsonConverter<LocationSeq>))]
public readonly record struct LocationSeq : ISeqValue<LocationSeq>
{
    /// <summary>
    /// Provisional sets that state for any value, while FromRaw derives it from the number, so a
    /// value read back from JSON is Provisional only if StateOf yields it.
    /// </summary>
    private LocationSeq(int value, SeqState state) => (Value, State) = (value, state);

    public int Value { get; }

    public SeqState State { get; }

    /// <summary>未指定（<c>default</c>）。</summary>
    public static LocationSeq Unset => default;

    /// <summary>永続化済みの SEQ。</summary>
    public static LocationSeq Existing(int value) => new(value, SeqState.Persisted);

    /// <summary>採番待ち（保存前の仮 SEQ）。</summary>
    public static LocationSeq Provisional(int value) => new(value, SeqState.Provisional);

    /// <summary>生値から復元する（正=永続化済み、負=採番待ち、0=未指定）。</summary>
    public static LocationSeq FromRaw(int value) => new(value, ValueObjectRules.StateOf(value));

    public static explicit operator int(LocationSeq seq) => seq.Value;

    public override string ToString() => Value.ToString();
}
