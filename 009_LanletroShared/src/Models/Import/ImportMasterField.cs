/*
 * Describes one import target field as an immutable record with init-only properties: identity and
 * aliases, binding requirement, optional rules, parent/child link flags, kubun code settings,
 * allowed codes and value normalization. Unset flags stay false, optional references stay null,
 * and both lists default to empty arrays, so readers need no null checks on them.
 */
using Lanletro.Shared.Import;

namespace Lanletro.Shared.Models.Import
{
    /// <summary>
    /// マスター項目（インポート先で値を入れられる項目）の属性。
    /// 各フィールドはシステム共通の属性（区分・紐付け先…）を持つ。
    /// </summary>
    public record ImportMasterField
    {
        /// <summary>
        /// Both Id and Label are required, so an object initializer that omits either one does not
        /// compile.
        /// </summary>
        public required string Id { get; init; }
        public required string Label { get; init; }

        /// <summary>
        /// 別名（この目的語を指すと扱う言い方）。既定は空。
        /// </summary>
        public IReadOnlyList<string> Aliases { get; init; } = Array.Empty<string>();
        public ImportBindingRequirement BindingRequirement { get; init; }
        /// <summary>
        /// Optional string-to-string function that stays null unless set; record equality compares
        /// this delegate by reference.
        /// </summary>
        public Func<string, string>? KeyCanonicalizer { get; init; }
        /// <summary>
        /// インポートの目的語ごとの取込みのルール。書かないと null。
        /// </summary>
        public IImportFieldRules? Rules { get; init; }
        /// <summary>
        /// このフィールドが区分（コードとラベルの変換がいる項目）かどうか。
        /// </summary>
        public bool IsKubun { get; init; } = false;
        /// <summary>列間リンクの入力として選択できる親目的語かどうか。</summary>
        public bool IsParent { get; init; } = false;
        /// <summary>
        /// 区分のコード値が入った側（受け皿）のフィールドかどうか。
        /// </summary>
        public bool IsChild { get; init; } = false;
        /// <summary>
        /// 対になる親フィールドの Id。
        /// </summary>
        public string? ParentId { get; init; }
        public bool IsConcat { get; init; } = false;
        /// <summary>
        /// 区分の値（コード文字列）を入れる側（受け皿）のフィールドの Id を
        /// 明示で指すのに使う。
        /// </summary>
        public string? KubunCodeKey { get; init; }
        /// <summary>
        /// When not set, this holds default(KubunSource), while the API URL and client name below
        /// stay null.
        /// </summary>
        public KubunSource KubunSource { get; init; }
        public string? KubunApiUrl { get; init; }
        public string? KubunApiClientName { get; init; }
        /// <summary>
        /// 区分の値をコードとラベルの対として扱うかどうか。
        /// </summary>
        public bool KubunLabelWithCode { get; init; }
        /// <summary>
        /// 値として許される正規のコード一覧。既定は空。
        /// </summary>
        public IReadOnlyList<string> AllowedCodes { get; init; } = Array.Empty<string>();
        /// <summary>
        /// 取り込んだ値をこのフィールドの値として採用する前に、
        /// 一度整える方法。
        /// </summary>
        public ImportValueNormalization Normalization { get; init; }
    }
}
