namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// RohoNumber VO 共通定数。
/// </summary>
public static class RohoNumber
{
    /// <summary>
    /// Segment widths in digits. CellDigits must stay equal to the sum of the four widths in
    /// CellSegmentDigits, 2+1+2+6 = 11, with the branch digits kept outside it.
    /// </summary>
    public const int PrefDigits    = 2;  // 都道府県コード
    public const int ShoshoDigits  = 1;  // 署所コード
    public const int KankatsuDigits = 2; // 管轄コード
    public const int KikanDigits   = 6;  // 期間
    public const int EdaDigits     = 3;  // 枝番
    public const int CellDigits    = 11; // pref(2)+shosho(1)+kankatsu(2)+kikan(6)

    /// <summary>
    /// Widths in cell order. The branch number is not included.
    /// </summary>
    public static int[] CellSegmentDigits() => [PrefDigits, ShoshoDigits, KankatsuDigits, KikanDigits];
}
