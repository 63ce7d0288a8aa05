/*
 * Decides whether the 法人番号 field on screen NSC004 is shown. A JimuUnionVisibilitySource carries
 * the registration flag, built either from the edit work or from an import row, and the single
 * gate in Table reads that flag.
 */
using Lanletro.Domain.CMN.Services.JimuUnion;
using Lanletro.Shared.Visibility;

namespace Lanletro.Domain.CMN.Fields;

/// <summary>可視制御ソース。法人番号登録有無が "1" でないとき画面「法人番号」は不可視。</summary>
public sealed class JimuUnionVisibilitySource
{
    public string 法人番号登録有無 { get; init; }

    public static JimuUnionVisibilitySource For(JimuUnionEditWork work) =>
        new() { 法人番号登録有無 = work.Houjin.RegisteredCode };

    public static JimuUnionVisibilitySource For(JimuUnionImportRowDto row) =>
        new() { 法人番号登録有無 = row.法人番号登録有無 };
}

/// <summary>事務組合取込処理画面(NSC004) の可視制御。</summary>
public static class JimuUnionVisibility
{
    /// <summary>画面ID。</summary>
    public const string ScreenId = "NSC004";
    /// <summary>法人番号登録有無="1" で法人番号列可視。</summary>
    public const string RegisteredCode = "1";

    /// <summary>
    /// Plain string equality, so "0", null or any value other than "1" hides 法人番号.
    /// </summary>
    public static bool HoujinRegistered(JimuUnionVisibilitySource s) =>
        s.法人番号登録有無 == RegisteredCode;

    public static VisibilityTable<JimuUnionVisibilitySource> Table { get; } = new(
        screenId: ScreenId,
        gates:
        [
            new(nameof(HoujinRegistered), HoujinRegistered,
                fields: [F.法人番号],
                inputs: [F.法人番号登録有無]),
        ]);

    public static class F
    {
        public const string 法人番号 = "法人番号";
        /// <summary>
        /// Matches both the import column Id and the source property name for the same flag.
        /// </summary>
        public const string 法人番号登録有無 = "法人番号登録有無";
    }
}
