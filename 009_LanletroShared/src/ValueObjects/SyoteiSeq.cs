/*
 * Holds a Syotei sequence number with its SeqState, carried in JSON as a bare number.
 */
using System.Text.Json.Serialization;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 所定労働SEQ。JSON・URL では素の数値。
/// </summary>
[JsonConverter(typeof(SeqValueJsonConverter<SyoteiSeq>))]
public readonly record struct SyoteiSeq : ISeqValue<SyoteiSeq>
{
    /// <summary>
    /// Tuple assignment sets both read-only properties at once; record equality then compares both.
    /// </summary>
    private SyoteiSeq(int value, SeqState state) => (Value, State) = (value, state);

    public int Value { get; }

    public SeqState State { get; }

    /// <summary>未指定（<c>default</c>）。</summary>
    public static SyoteiSeq Unset => default;

    /// <summary>永続化済みの SEQ。</summary>
    public static SyoteiSeq Existing(int value) => new(value, SeqState.Persisted);

    /// <summary>生値から復元する（正=永続化済み、負=採番待ち、0=未指定）。</summary>
    public static SyoteiSeq FromRaw(int value) => new(value, ValueObjectRules.StateOf(value));

    public static explicit operator int(SyoteiSeq seq) => seq.Value;

    /// <summary>
    /// Current-culture formatting; the JSON converter formats property names with the invariant
    /// culture.
    /// </summary>
    public override string ToString() => Value.ToString();
}
