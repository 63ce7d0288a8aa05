/// <summary>団体情報（文書E-4）の表記・照合キー・取込別名。論理名·画面表記は文書15.3に従う。</summary>
namespace Lanletro.Domain.GALLENO.Fields;

using Lanletro.Shared.Fields;

/// <summary>
/// For Code and Name the key string differs from the screen label, and only Code and CollAgentNo
/// pass a third string argument.
/// </summary>
public static class LocalGovOrgFields
{
    /// <summary>
    /// Stored and looked up under 団体コード from Keys, while the screen shows 市区町村コード, so matching by
    /// the label would miss.
    /// </summary>
    public static readonly FieldDef Code = new(Keys.Code, "市区町村コード", "Code");

    /// <summary>予備（文書E-5）。画面・印字対象外。</summary>
    public static readonly FieldDef Name = new(Keys.Name, "市区町村名");

    /// <summary>予備（文書E-5）。画面・印字対象外。</summary>
    public static readonly FieldDef CollAgentNo =
        new(Keys.CollAgentNo, "徴収義務者番号", "CollAgentNo");

    /// <summary>文書15.3.1の表記に準拠（既存文書との照合を保つ）。</summary>
    public static class Keys
    {
        /// <summary>
        /// Import column Ids and key-field lists use these constants, so a change here changes
        /// which column names match.
        /// </summary>
        public const string Code = "団体コード";
        public const string Name = "団体名";
        public const string CollAgentNo = "徴収義務者番号";
    }
}
