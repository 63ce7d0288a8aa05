/*
 * Declares the settings enums for file import in two namespaces. The import models get the header
 * row, column joining, column binding requirement, category source and value normalization enums.
 * The import process gets duplicate handling and column value types. ImportLinkMethod is stored by
 * name in presets, so renaming one of its members changes what saved presets match.
 */
namespace Lanletro.Shared.Models.Import
{
    /// <summary>取込ファイル先頭行の扱い。</summary>
    public enum ImportHeadMode
    {
        /// <summary>項目名称として使う（既定値）。</summary>
        AsName,
        /// <summary>1件目のデータとして取り込む。</summary>
        AsData,
        /// <summary>無視する。</summary>
        Ignore,
    }

    /// <summary>複数列をつなぐ方法（プリセットには名前で保存）。</summary>
    public enum ImportLinkMethod
    {
        /// <summary>連結（既定値）。</summary>
        And,
        /// <summary>加算。</summary>
        Add,
        /// <summary>減算。</summary>
        Sub,
        /// <summary>スラッシュ。</summary>
        Slash,
    }

    /// <summary>取込項目の列束縛の要否。</summary>
    public enum ImportBindingRequirement
    {
        /// <summary>任意（既定値）。</summary>
        Optional,
        /// <summary>任意だが束縛を勧める。</summary>
        Recommended,
        /// <summary>束縛しない。</summary>
        Ignored,
        /// <summary>常に必須。</summary>
        Required,
        /// <summary>新規追加行があるときだけ必須。</summary>
        RequiredOnNew,
    }

    /// <summary>区分の選択肢の取得元。</summary>
    public enum KubunSource
    {
        /// <summary>KubunCodeKey でコードマスタから（既定値）。</summary>
        CodeMaster,
        /// <summary>KubunApiUrl の API から。</summary>
        ApiEndpoint,
    }

    /// <summary>取込値の正規化。</summary>
    public enum ImportValueNormalization
    {
        /// <summary>正規化しない（既定値）。</summary>
        None,
        /// <summary>
        /// PostalCode, StripPostalSeparator, ZipAutoHyphen and DisplayPostalCode hold the values 1
        /// to 4 after None. Inserting a member before them shifts those values and the two that
        /// follow.
        /// </summary>
        PostalCode,
        StripPostalSeparator,
        ZipAutoHyphen,
        DisplayPostalCode,
        /// <summary>4 桁（MMDD）を月日に。</summary>
        FourDigitsToMonthDay,
        /// <summary>時刻文字列を分数の文字列に。</summary>
        TimeTextToMinutesString,
    }
}

namespace Lanletro.Shared.Import
{
    /// <summary>
    /// 取込で既存と重複した行の扱い。API へは数値で送る（Skip=0, Overwrite=1, Error=2）。
    /// </summary>
    public enum DuplicateHandling
    {
        /// <summary>取り込まない（既定値）。</summary>
        Skip,
        /// <summary>上書きする。</summary>
        Overwrite,
        /// <summary>エラーにする。</summary>
        Error,
    }

    /// <summary>ImportColumn 属性の値の型。</summary>
    public enum ImportColumnType
    {
        /// <summary>
        /// Text comes first, so an ImportColumnType that is never set reads as Text. Integer,
        /// Decimal, Date and Boolean follow in that order.
        /// </summary>
        Text,
        Integer,
        Decimal,
        Date,
        Boolean,
    }
}
