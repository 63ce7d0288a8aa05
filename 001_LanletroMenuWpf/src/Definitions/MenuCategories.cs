using Lanletro.Menu.Wpf.Models;

namespace Lanletro.Menu.Wpf.Definitions;

/// <summary>
/// 旧アブリケーションのメニューカテゴリ定数クラス（大カテゴリ）
/// </summary>
public static class MenuCategories
{
    /// <summary>
    /// メニューカテゴリ一覧
    /// </summary>
    public static readonly List<MenuCategory> Items = new()
    {
        // OLDJGY
        // 基本登録＆訂正
        new("OLDJGY_Sub001", "基本登録＆訂正","OLDJGY"),
        // その他入力
        new("OLDJGY_Sub002", "その他入力","OLDJGY"),
        // 印刷関係
        new("OLDJGY_Sub003", "印刷関係","OLDJGY"),
        // 特殊処理
        new("OLDJGY_Sub004", "特殊処理","OLDJGY"),
        // テキストデータ入出力
        new("OLDJGY_Sub005", "テキストデータ入出力","OLDJGY"),
        // パワーアップツール
        new("OLDJGY_Sub006", "パワーアップツール","OLDJGY"),

        // OLDKJN
        // 基本登録＆訂正
        new("OLDKJN_Sub001", "基本登録＆訂正","OLDKJN"),
        // 入社・退社・資格喪失
        new("OLDKJN_Sub002", "入社・退社・資格喪失","OLDKJN"),
        // 有給休暇
        new("OLDKJN_Sub003", "有給休暇","OLDKJN"),
        // その他入力
        new("OLDKJN_Sub004", "その他入力","OLDKJN"),
        // 印刷関係
        new("OLDKJN_Sub005", "印刷関係","OLDKJN"),
        // 特殊処理
        new("OLDKJN_Sub006", "特殊処理","OLDKJN"),
        // テキストデータ入出力
        new("OLDKJN_Sub007", "テキストデータ入出力","OLDKJN"),
        // パワーアップツール
        new("OLDKJN_Sub008", "パワーアップツール","OLDKJN"),

        // SYHKYH
        // 月変処理
        new("SYHKYH_Sub001", "月変処理","SYHKYH"),
        // 算定処理
        new("SYHKYH_Sub002", "算定処理","SYHKYH"),
        // 健保厚年関係
        new("SYHKYH_Sub003", "健保厚年関係","SYHKYH"),
        // 雇用保険関係
        new("SYHKYH_Sub004", "雇用保険関係","SYHKYH"),
        // 社保・雇用関係
        new("SYHKYH_Sub005", "社保・雇用関係","SYHKYH"),
        // 保険料通知
        new("SYHKYH_Sub006", "保険料通知","SYHKYH"),

        // SUBMIT
        // 初期設定
        new("SUBMIT_Sub001", "初期設定","SUBMIT"),
        // e-Gov電子申請
        new("SUBMIT_Sub002", "e-Gov電子申請","SUBMIT"),
        // マイナポータル
        new("SUBMIT_Sub003", "マイナポータル","SUBMIT"),
        // 申請届出書磁気媒体
        new("SUBMIT_Sub004", "磁気媒体届出書","SUBMIT"),
        // その他
        new("SUBMIT_Sub005", "その他","SUBMIT"),

        // WAGES
        // 賃金手入力
        new("WAGES_Sub001", "賃金手入力","WAGES"),
        // 賃金管理データの訂正
        new("WAGES_Sub002", "賃金管理データの訂正","WAGES"),
        // 印刷関係
        new("WAGES_Sub003", "印刷関係","WAGES"),
        // その他
        new("WAGES_Sub004", "その他","WAGES"),
        // テキストデータ入出力
        new("WAGES_Sub005", "テキストデータ入出力","WAGES"),

        // OLDPAYMENT
        // 初期設定
        new("OLDPAYMENT_Sub001", "初期設定","OLDPAYMENT"),
        // 有給休暇
        new("OLDPAYMENT_Sub002", "有給休暇","OLDPAYMENT"),
        // 給与計算
        new("OLDPAYMENT_Sub003", "給与計算","OLDPAYMENT"),
        // 印刷関係
        new("OLDPAYMENT_Sub004", "印刷関係","OLDPAYMENT"),
        // その他
        new("OLDPAYMENT_Sub005", "その他","OLDPAYMENT"),
        // テキストデータ入出力
        new("OLDPAYMENT_Sub006", "テキストデータ入出力","OLDPAYMENT"),
        // パワーアップツール
        new("OLDPAYMENT_Sub007", "パワーアップツール","OLDPAYMENT"),

        // BONUS
        // 初期設定
        new("BONUS_Sub001", "初期設定","BONUS"),
        // 賞与計算
        new("BONUS_Sub002", "賞与計算","BONUS"),
        // 印刷関係
        new("BONUS_Sub003", "印刷関係","BONUS"),
        // その他
        new("BONUS_Sub004", "その他","BONUS"),
        // テキストデータ入出力
        new("BONUS_Sub005", "テキストデータ入出力","BONUS"),
        // パワーアップツール
        new("BONUS_Sub006", "パワーアップツール","BONUS"),

        // NENCHO
        // 最初に行う処理
        new("NENCHO_Sub001", "最初に行う処理","NENCHO"),
        // 年末調整の基本処理
        new("NENCHO_Sub002", "年末調整の基本処理","NENCHO"),
        // 確定後処理
        new("NENCHO_Sub003", "確定後処理","NENCHO"),
        // 支払調書
        new("NENCHO_Sub004", "支払調書","NENCHO"),
        // 印刷関係
        new("NENCHO_Sub005", "印刷関係","NENCHO"),
        // その他
        new("NENCHO_Sub006", "その他","NENCHO"),

        // ROUHO
        // 任意加入(第１種特別加入)
        new("ROUHO_Sub001", "第1種特別加入","ROUHO"),
        // 一括有期事業
        new("ROUHO_Sub002", "一括有期事業","ROUHO"),
        // 年度更新
        new("ROUHO_Sub003", "年度更新","ROUHO"),
        // 印刷関係
        new("ROUHO_Sub004", "印刷関係","ROUHO"),
        // 電子申請
        new("ROUHO_Sub005", "電子申請","ROUHO"),
        // 月別集計区分訂正
        new("ROUHO_Sub006", "月別集計区分訂正","ROUHO"),
        // その他
        new("ROUHO_Sub007", "その他","ROUHO"),

        // JIMUKUMI
        // 任意加入(第１種特別加入)
        new("JIMUKUMI_Sub001", "第1種特別加入","JIMUKUMI"),
        // 任意加入(第２種特別加入)
        new("JIMUKUMI_Sub002", "第2種特別加入","JIMUKUMI"),
        // 一括有期事業
        new("JIMUKUMI_Sub003", "一括有期事業","JIMUKUMI"),
        // 雇用保険関係
        new("JIMUKUMI_Sub004", "雇用保険関係","JIMUKUMI"),
        // 印刷関係
        new("JIMUKUMI_Sub005", "印刷関係","JIMUKUMI"),

        // JIMUNEN
        // 事前チェックリスト
        new("JIMUNEN_Sub001", "事前チェックリスト印刷","JIMUNEN"),
        // 年度更新
        new("JIMUNEN_Sub002", "年度更新","JIMUNEN"),
        // 月別集計区分訂正
        new("JIMUNEN_Sub003", "月別集計区分訂正","JIMUNEN"),
        // 賃金データ
        new("JIMUNEN_Sub004", "賃金データ印刷","JIMUNEN"),
        // 印刷関係
        new("JIMUNEN_Sub005", "印刷関係","JIMUNEN"),

        // REWARD
        // 基本登録
        new("REWARD_Sub001", "基本登録","REWARD"),
        // 請求業務
        new("REWARD_Sub002", "請求業務","REWARD"),
        // 印刷関係
        new("REWARD_Sub003", "印刷関係","REWARD"),
        // 特殊処理
        new("REWARD_Sub004", "特殊処理","REWARD"),

        // ROUROU
        // 労使協定
        new("ROUROU_Sub001", "労使協定","ROUROU"),
        // 労災申請
        new("ROUROU_Sub002", "労災申請","ROUROU"),
        // 労災申請 業務
        new("ROUROU_Sub003", "労災申請 業務災害用","ROUROU"),
        // 労災申請 通勤
        new("ROUROU_Sub004", "労災申請 通勤災害用","ROUROU"),
        // 電子申請
        new("ROUROU_Sub005", "電子申請","ROUROU"),
        // その他
        new("ROUROU_Sub006", "その他","ROUROU"),

        // OLDCMN
        // 共通マスタ１
        new("OLDCMN_Sub001", "共通マスタ１","OLDCMN"),
        // 共通マスタ２
        new("OLDCMN_Sub002", "共通マスタ２","OLDCMN"),
        // 共通マスタ３
        new("OLDCMN_Sub003", "共通マスタ３","OLDCMN"),
        // テキストデータ入出力
        new("OLDCMN_Sub004", "テキストデータ入出力","OLDCMN"),

        // HOSHU
        // バックアップ処理
        new("HOSHU_Sub001", "バックアップ処理","HOSHU"),
        // 復元処理
        new("HOSHU_Sub002", "復元処理","HOSHU"),
        // データベース関係
        new("HOSHU_Sub003", "データベース関係","HOSHU"),
        // 特殊処理
        new("HOSHU_Sub004", "特殊処理","HOSHU"),
        // ASP
        new("HOSHU_Sub005", "ASP限定","HOSHU"),

        // GALLENO
        // 基本情報(登録・検索)
        new("GALLENO_Sub001", "基本情報(登録・検索)","GALLENO"),
        // 各種マスタ(登録・検索)
        new("GALLENO_Sub002", "各種マスタ(登録・検索)","GALLENO"),
        // 給与関連(登録・検索)
        new("GALLENO_Sub003", "給与関連(登録・検索)","GALLENO"),

        // KJN
        // 基本情報
        new("KJN_Sub001", "基本情報","KJN"),

        // KY
        // 給与計算
        new("KY_Sub001", "給与計算","KY"),
        // 初期設定
        new("KY_Sub002", "初期設定","KY"),
        new("KY_Sub003", "","KY"),

        // CMN
        // 共通マスタ
        new("CMN_Sub001", "共通マスタ","CMN"),
    };
}
