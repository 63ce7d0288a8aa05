/*
 * Defines preset input filters, each pairing an allowed-character range string with flags saying
 * whether digits and hyphens are normalized.
 */
namespace Lanletro.Shared.Inputs;

/// <summary>
/// 入力フィルタ（許可文字の定義）
/// </summary>
public sealed record class NsInputFilter
{
    public static readonly NsInputFilter Digits = new(true, false,           "0-9");
    public static readonly NsInputFilter DigitsAndHyphen = new(true, true,   "0-9-");
    public static readonly NsInputFilter HankakuAlnum = new(true, false,     "0-9A-Za-z");
    /// <summary>
    /// The range from ! to ~ covers every printable ASCII character except space.
    /// </summary>
    public static readonly NsInputFilter HankakuAlnumSymbol = new(true, true, "!-~");
    public bool NormalizeDigits { get; }
    public bool NormalizeHyphen { get; }
    public string Allow { get; }

    /// <summary>
    /// Private, so callers cannot build their own filters with this constructor.
    /// </summary>
    private NsInputFilter(bool normalizeDigits, bool normalizeHyphen, string allow)
    {
        NormalizeDigits = normalizeDigits;
        NormalizeHyphen = normalizeHyphen;
        Allow = allow;
    }
}
