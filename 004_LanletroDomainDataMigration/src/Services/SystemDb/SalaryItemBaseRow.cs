namespace Lanletro.Domain.DataMigration.Services.SystemDb;

/// <summary>
/// システムDB の給与項目基礎テーブルから **検査で参照する列のみ** を射影した行型。
///
///  - 項目分類（PK1）
///  - 項目タイプ（PK2）
///  - 項目基礎名称
///  - 項目名称1〜4
///  - 項目セットID（項目セット明細テーブル結合キー）
///  - 入力単位・整数部桁数・小数部桁数（入力値形式チェック）
///  - 標準入力区分
///  - 属性変更可否
///  - まるめ方法
///  - 割増率（単独項目再カウント）
///  - 加算区分〜旧システム項目タイプ（派生分析用の保持列）
///  - 並び順
///  - 削除フラグ
/// </summary>
public sealed class SalaryItemBaseRow
{
    /// <summary>項目分類（DB実測 CHAR(1) 末尾スペース埋め → 呼出側で TrimEnd 必要）。</summary>
    public string 項目分類 { get; set; } = "";

    /// <summary>項目タイプ（DB実測 CHAR(3) 末尾スペース埋め → 呼出側で TrimEnd 必要）。</summary>
    public string 項目タイプ { get; set; } = "";

    /// <summary>項目基礎名称。</summary>
    public string? 項目基礎名称 { get; set; }

    /// <summary>項目名称1（プロンプト）。生成エラー一覧 #ITEM 行の表示に使う。</summary>
    public string? 項目名称1 { get; set; }

    /// <summary>項目名称2（項目略称）。</summary>
    public string? 項目名称2 { get; set; }

    /// <summary>項目名称3。</summary>
    public string? 項目名称3 { get; set; }

    /// <summary>項目名称4。</summary>
    public string? 項目名称4 { get; set; }

    /// <summary>項目セットID（Set 結合キー）。</summary>
    public string? 項目セットID { get; set; }

    /// <summary>入力単位（入力値形式チェック。DB実測 CHAR(3) → TrimEnd）。</summary>
    public string? 入力単位 { get; set; }

    /// <summary>整数部桁数（入力値形式チェック。NULL 可）。</summary>
    public int? 整数部桁数 { get; set; }

    /// <summary>小数部桁数（入力値形式チェック。NULL 可）。</summary>
    public int? 小数部桁数 { get; set; }

    /// <summary>標準入力区分（DB実測 CHAR(1) → TrimEnd）。</summary>
    public string? 標準入力区分 { get; set; }

    /// <summary>属性変更可否（DB実測 CHAR(1) → TrimEnd）。</summary>
    public string? 属性変更可否 { get; set; }

    /// <summary>まるめ方法（NULL 可。DB実測 CHAR(1) → TrimEnd）。</summary>
    public string? まるめ方法 { get; set; }

    /// <summary>割増率（NULL 可）。単独項目再カウント判定に使用。</summary>
    public int? 割増率 { get; set; }

    /// <summary>加算区分（派生分析用の保持列。DB実測 CHAR(1) 末尾スペース埋め）。</summary>
    public string? 加算区分 { get; set; }

    /// <summary>時間外基礎（派生分析用の保持列。DB実測 CHAR(1) → TrimEnd）。</summary>
    public string? 時間外基礎 { get; set; }

    /// <summary>不就労基礎（派生分析用の保持列。DB実測 CHAR(1) → TrimEnd）。</summary>
    public string? 不就労基礎 { get; set; }

    /// <summary>割増基礎区分（派生分析用の保持列。DB実測 CHAR(1) 末尾スペース埋め）。</summary>
    public string? 割増基礎区分 { get; set; }

    /// <summary>社保算定基礎（派生分析用の保持列。DB実測 CHAR(1) → TrimEnd）。</summary>
    public string? 社保算定基礎 { get; set; }

    /// <summary>労保算定基礎（派生分析用の保持列。DB実測 CHAR(1) → TrimEnd）。</summary>
    public string? 労保算定基礎 { get; set; }

    /// <summary>課税区分（派生分析用の保持列。DB実測 CHAR(1) 末尾スペース埋め）。</summary>
    public string? 課税区分 { get; set; }

    /// <summary>固定的賃金区分（派生分析用の保持列。DB実測 CHAR(1) → TrimEnd）。</summary>
    public string? 固定的賃金区分 { get; set; }

    /// <summary>日割り計算有無（派生分析用の保持列。DB実測 CHAR(1) → TrimEnd）。</summary>
    public string? 日割り計算有無 { get; set; }

    /// <summary>有休加算区分（派生分析用の保持列。DB実測 CHAR(1) → TrimEnd）。</summary>
    public string? 有休加算区分 { get; set; }

    /// <summary>有休加算対象区分（派生分析用の保持列。DB実測 CHAR(1) → TrimEnd）。</summary>
    public string? 有休加算対象区分 { get; set; }

    /// <summary>欠勤控除単価区分（派生分析用の保持列。DB実測 CHAR(1) → TrimEnd）。</summary>
    public string? 欠勤控除単価区分 { get; set; }

    /// <summary>介護保険料加算区分（派生分析用の保持列。DB実測 CHAR(1) 末尾スペース埋め）。</summary>
    public string? 介護保険料加算区分 { get; set; }

    /// <summary>まるめ時期（派生分析用の保持列。DB実測 CHAR(1) → TrimEnd）。</summary>
    public string? まるめ時期 { get; set; }

    /// <summary>通勤手当減額区分（派生分析用の保持列。DB実測 CHAR(1) → TrimEnd）。</summary>
    public string? 通勤手当減額区分 { get; set; }

    /// <summary>基礎単価使用区分（派生分析用の保持列。DB実測 CHAR(1) → TrimEnd）。</summary>
    public string? 基礎単価使用区分 { get; set; }

    /// <summary>手当消費税区分（派生分析用の保持列。DB実測 CHAR(1) → TrimEnd）。</summary>
    public string? 手当消費税区分 { get; set; }

    /// <summary>小数非課税区分（派生分析用の保持列。DB実測 CHAR(1) → TrimEnd）。</summary>
    public string? 小数非課税区分 { get; set; }

    /// <summary>印字有無（派生分析用の保持列。DB実測 CHAR(1) → TrimEnd）。</summary>
    public string? 印字有無 { get; set; }

    /// <summary>旧システム項目分類（派生分析用の保持列。DB実測 CHAR(1) 末尾スペース埋め）。</summary>
    public string? 旧システム項目分類 { get; set; }

    /// <summary>旧システム項目タイプ（派生分析用の保持列。DB実測 CHAR(3) → TrimEnd）。</summary>
    public string? 旧システム項目タイプ { get; set; }

    /// <summary>並び順（生成エラー一覧 ソート用）。</summary>
    public int? 並び順 { get; set; }

    /// <summary>削除フラグ（DB実測 CHAR(1) · 既定 '0'）。</summary>
    public string? 削除フラグ { get; set; }
}
