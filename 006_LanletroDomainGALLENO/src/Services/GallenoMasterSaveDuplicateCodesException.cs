/*
 * Reports the codes a bulk master save found duplicated, with a fixed message.
 */
namespace Lanletro.Domain.GALLENO.Services;

/// <summary>マスター一括保存でコードが重複していたときの例外。</summary>
public class GallenoMasterSaveDuplicateCodesException : Exception
{
    /// <summary>重複していたコード一覧。</summary>
    public IReadOnlyList<string> Codes { get; }

    /// <summary>コンストラクタ</summary>
    public GallenoMasterSaveDuplicateCodesException(IReadOnlyList<string> codes)
        : base("コードが重複しています。")
    {
        // The list is stored as given, with no null check or copy.
        Codes = codes;
    }
}
