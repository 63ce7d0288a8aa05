namespace Lanletro.Domain.GALLENO.Fields;

/// <summary>
/// 労災可視性を決める <c>(労保関係成立区分, 労保関係適用区分, 労保保険料支払区分)</c> の
/// 3 項目をまとめて保持する値オブジェクト。
/// </summary>
public sealed record RouhoVisibilitySource(string 労保関係成立区分, string 労保関係適用区分, string 労保保険料支払区分)
{
    /// <summary>
    /// 事務所労保行から値オブジェクトを組み立てる。
    /// </summary>
    public static RouhoVisibilitySource For(Services.Office.OfficeRouhoEntry e)
        => new(e.労保関係成立区分, e.労保関係適用区分, e.労保保険料支払区分);

    /// <summary>
    /// 取込行（OfficeRouhoImportRowDto）から値オブジェクトを組み立てる。
    /// </summary>
    public static RouhoVisibilitySource For(Services.Office.OfficeRouhoImportRowDto r)
        => new(r.労保関係成立区分, r.労保関係適用区分, r.労保保険料支払区分);
}
