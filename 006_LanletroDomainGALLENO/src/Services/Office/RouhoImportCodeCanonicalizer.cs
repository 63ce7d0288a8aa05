/*
 * Normalises selected code columns of an OfficeRouhoImportRowDto in place. Rules maps each column
 * name to an action that rewrites that property through the matching canonicalizer, and Apply runs
 * every action on the row. ExemptFields only records, with a reason, the columns left raw, and
 * Apply does not read it. Each rule touches its own property, so the order in which Apply
 * enumerates the rules does not change the result.
 */
using System;
using System.Collections.Generic;

namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>取込の値の正準化の規則表。</summary>
public static class RouhoImportCodeCanonicalizer
{
    /// <summary>正準化を行わず生値を通す項目と理由。</summary>
    public static IReadOnlyDictionary<string, string> ExemptFields { get; } =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["事業所コード"] = "生値が業務キー。VO (GallenoCode) が正準化ファクトリを持たない",
            ["監督署コード"] = "参照先は system-db の労働基準監督署マスタ。VO (LabourStandardsOfficeCode) が正準化ファクトリを持たない",
            ["安定所コード"] = "参照先は system-db の公共職業安定所マスタ。VO (HelloWorkCode) が正準化ファクトリを持たない",
            ["事業種類コード"] = "取込では労災事業種類マスタの区分選択肢として解決する。VO (RosaiBusinessTypeCode) が正準化ファクトリを持たない",
            ["事業種類細目コード"] = "正準形が 4 桁 (事業種類コード 2 桁 + 細目 2 桁) なので 2 桁 0 埋めが当たらない。照合先マスタも存在しない (RosaiConstructionIndustry の docstring 参照)",
        };

    /// <summary>DTO の正準化対象フィールドと、その正準化処理。</summary>
    public static IReadOnlyDictionary<string, Action<OfficeRouhoImportRowDto>> Rules { get; } =
        new Dictionary<string, Action<OfficeRouhoImportRowDto>>(StringComparer.Ordinal)
        {
            ["事業所労保コード"] = r => r.事業所労保コード = Rewrite(r.事業所労保コード, RouhoEntryValidation.CanonicalizeCode),
            ["事業場コード"] = r => r.事業場コード = Rewrite(r.事業場コード, Lanletro.Domain.GALLENO.Services.Location.LocationValidation.CanonicalizeCode),
            ["事務組合コード"] = r => r.事務組合コード = Rewrite(r.事務組合コード, code => Lanletro.Shared.ValueObjects.JimuUnionCode.FromInput(code).Value ?? ""),
            ["取引銀行コード"] = r => r.取引銀行コード = Rewrite(r.取引銀行コード, Lanletro.Domain.GALLENO.Services.TransBank.TransBankValidation.CanonicalizeCode),
            ["事務組合銀行コード"] = r => r.事務組合銀行コード = Rewrite(r.事務組合銀行コード, code => Lanletro.Shared.ValueObjects.JimuUnionBankCode.FromInput(code).Value ?? ""),
        };

    /// <summary>
    /// Null or empty values are returned unchanged, so an absent column stays absent instead of
    /// becoming whatever a canonicalizer yields for empty input.
    /// </summary>
    private static string Rewrite(string raw, Func<string, string> canonicalize)
        => string.IsNullOrEmpty(raw) ? raw : canonicalize(raw);

    /// <summary>DTO の全項目へ正準化規則を適用する。<see cref="Rules" /> に登録があるフィールドだけが正準化対象で、それ以外は DTO 型の値のまま残る。</summary>
    public static void Apply(OfficeRouhoImportRowDto row)
    {
        // A null row throws ArgumentNullException before any rule runs.
        ArgumentNullException.ThrowIfNull(row);
        foreach (var rule in Rules.Values)
            rule(row);
    }
}
