/*
 * Builds one fixed, in-memory catalogue of menu entries that the menu code can read from the
 * shared MenuItems.Items list. Each entry is made with the seven-argument MenuItem constructor: an
 * action kind, a key, a display label, a program or file name, a parameter string, a group key and
 * a sub-group key. Entries of kind ProgramCode pass comma-separated KEY=VALUE parameter strings,
 * while ProgramPdf and Page entries pass an empty one. The order of the entries in the source is
 * the order of the list, because List keeps insertion order. Nothing here filters, sorts or
 * validates the entries.
 */
using Lanletro.Shared.Models;
using System.Collections.Generic;

namespace Lanletro.Menu.Wpf.Definitions;

/// <summary>
/// The class cannot be instantiated. The catalogue is built by the static field initializer, which
/// runs once before the class is first used. No method depends on a prior call to set it up.
/// </summary>
public static class MenuItems
{
    public static readonly List<MenuItem> Items = new()
    {
        // 事業所登録のサブメニュー項目

        new(MenuActionType.ProgramCode, "OLDJGY_SHAA01", "事業所基本情報 新規登録", "SHAA01", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub001"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHAAA1", "　事業所基本データ訂正", "SHAAA1", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub001"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHAAA2", "　事業所基本設定訂正", "SHAAA2", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub001"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHAAA3", "　事業所所定・給与訂正", "SHAAA3", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub001"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHAAA4", "　事業所社会保険訂正", "SHAAA4", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub001"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHFA01", "　事業所労働保険訂正", "SHFA01", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub001"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHFA02", "労働保険 事業場登録", "SHFA02", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub001"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHAA03", "取引銀行登録", "SHAA03", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub001"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHAA11", "事業所市区町村登録", "SHAA11", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub001"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHAA07", "部門コード登録", "SHAA07", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub001"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHAA08", "職位コード登録", "SHAA08", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub001"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHAA09", "資格コード登録", "SHAA09", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub001"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHAA10", "住居コード登録", "SHAA10", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub001"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHAA05", "年間所定労働登録", "SHAA05", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub001"),

        new(MenuActionType.ProgramCode, "OLDJGY_SHYA02", "事業所住所一覧変更", "SHYA02", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub002"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHYA03", "住所一括登録（CSVより）", "SHYA03", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub002"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHFA94", "労働保険業種一覧形式入力", "SHFA94", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub002"),

        new(MenuActionType.ProgramCode, "OLDJGY_SHAA02", "事業所台帳管理", "SHAA02", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub003"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHAB01", "事業所一覧表", "SHAB01", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub003"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHAB02", "業務管理一覧表", "SHAB02", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub003"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHAB03", "社保新規適用事業所調査票", "SHAB03", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub003"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHAC01", "宛名ラベル印刷", "SHAC01", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub003"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHAD01", "求人票印刷（事業所登録シート）", "SHAD01", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub003"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHAD02", "求人票印刷（求人申込書）", "SHAD02", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub003"),

        new(MenuActionType.ProgramCode, "OLDJGY_SHAA99", "事業所コード 訂正", "SHAA99", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub004"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHXA36", "事業所データ 削除", "SHXA36", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub004"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHAA98", "事業所データ 複写", "SHAA98", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF","OLDJGY","OLDJGY_Sub004"),

        new(MenuActionType.ProgramCode, "OLDJGY_SHXA41", "事業所情報出力", "SHXA41", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF","OLDJGY","OLDJGY_Sub005"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHAAX1", "事業所情報取込", "SHAAX1", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF","OLDJGY","OLDJGY_Sub005"),

        new(MenuActionType.ProgramCode, "OLDJGY_SHTL02", "基本情報", "SHTL02", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF","OLDJGY","OLDJGY_Sub006"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHTL03", "労働保険", "SHTL03", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF","OLDJGY","OLDJGY_Sub006"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHTL04", "労働保険事業場", "SHTL04", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF","OLDJGY","OLDJGY_Sub006"),
        new(MenuActionType.ProgramCode, "OLDJGY_SHTL05", "取引銀行", "SHTL05", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF","OLDJGY","OLDJGY_Sub006"),

        // 個人台帳管理のサブメニュー項目
        new(MenuActionType.ProgramCode, "OLDKJN_SHBA01", "個人基本情報 新規登録", "SHBA01", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub001"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAA1", "　個人基本データ訂正", "SHBAA1", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub001"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAA2", "　個人給与情報訂正", "SHBAA2", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub001"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAA3", "　個人所得・住民税訂正", "SHBAA3", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub001"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAA4", "　個人社会保険訂正", "SHBAA4", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub001"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAA5", "　個人労働保険訂正", "SHBAA5", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub001"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBA03", "給与・賞与支払方法（銀行）登録", "SHBA03", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub001"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAAT", "個人情報の自由項目検索", "SHBAAT", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub001"),

        new(MenuActionType.ProgramCode, "OLDKJN_SHGA01", "入社手続き業務", "SHGA01", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub002"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHGB04", "退職手続き業務", "SHGB04", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub002"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHGB01", "退職データ入力", "SHGB01", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF", "OLDKJN", "OLDKJN_Sub002"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBA04", "健保厚年資格喪失入力", "SHBA04", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub002"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBA11", "雇用保険資格喪失入力", "SHBA11", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub002"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBA40", "退職後継続再雇用入力", "SHBA40", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub002"),

        new(MenuActionType.ProgramCode, "OLDKJN_SHBAA6", "年次有給休暇付与設定", "SHBAA6", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub003"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAA7", "有給休暇付与処理", "SHBAA7", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub003"),

        new(MenuActionType.ProgramCode, "OLDKJN_SHDA01", "年次有給休暇管理簿", "SHDA01", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub003"),

        new(MenuActionType.ProgramCode, "OLDKJN_SHBAAE", "個人労災業種等一括形式訂正", "SHBAAE", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub004"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAA9", "基本給一覧形式訂正", "SHBAA9", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub004"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHEB10", "介護保険控除区分一覧形式訂正", "SHEB10", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub004"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAA8", "住民税一覧形式訂正", "SHBAA8", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub004"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBA10", "標準報酬月額一覧形式入力", "SHBA10", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub004"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAAQ", "通勤手当一覧入力", "SHBAAQ", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub004"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHYA01", "市区町村・住所等一覧形式訂正", "SHYA01", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub004"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHYA04", "住所データ一括登録（CSVより）", "SHYA04", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub004"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAAH", "個人マスタ市区町村コード一括訂正", "SHBAAH", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub004"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAAC", "FD申請用個人姓名登録", "SHBAAC", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub004"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAAA", "標準報酬月額変更記録メンテナンス", "SHBAAA", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub004"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAB2", "雇保職種・在留資格等一括変更", "SHBAB2", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub004"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAB3", "高年齢被保険者雇用免除廃止通知", "SHBAB3", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub004"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBA42", "所定労働日数一括訂正", "SHBA42", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub004"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAB4", "70歳以上被用者検索＆変更", "SHBAB4", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub004"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBA41", "賞与年4回以上支給見込額入力", "SHBA41", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub004"),

        new(MenuActionType.ProgramCode, "OLDKJN_SHBA02", "個人台帳管理（労働者名簿）", "SHBA02", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub005"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBB02", "個人一覧表", "SHBB02", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub005"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBA12", "雇入通知書", "SHBA12", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub005"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBA33", "給与所得者異動届出書", "SHBA33", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub005"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAAF", "入社・資格取得者一覧表", "SHBAAF", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub005"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAAD", "退職者一覧表", "SHBAAD", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub005"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBA16", "資格喪失手続完了報告書", "SHBA16", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub005"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAAO", "社会保険・雇用保険喪失年齢検索", "SHBAAO", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub005"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAAB", "指定日現在年齢検索一覧表", "SHBAAB", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub005"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAAI", "扶養家族年齢検索一覧表", "SHBAAI", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub005"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAAP", "個人用宛名ラベル印刷", "SHBAAP", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub005"),

        new(MenuActionType.ProgramCode, "OLDKJN_SHBA98", "部門内連番,処理順コード変更", "SHBA98", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub006"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBA99", "個人コード変更", "SHBA99", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub006"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHXA38", "個人データ削除", "SHXA38", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub006"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBA97", "個人基本情報の別事業所への複写", "SHBA97", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub006"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAAR", "扶養控除対象人数変更", "SHBAAR", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","OLDKJN","OLDKJN_Sub006"),

        new(MenuActionType.ProgramCode, "OLDKJN_SHXA42", "個人情報出力", "SHXA42", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDKJN","OLDKJN_Sub007"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHXA52", "事業所別個人情報出力", "SHXA52", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF","OLDKJN","OLDKJN_Sub007"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHXA56", "本人家族情報出力", "SHXA56", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDKJN","OLDKJN_Sub007"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAX1", "基本情報データ取込", "SHBAX1", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF","OLDKJN","OLDKJN_Sub007"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAX2", "給与情報データ取込", "SHBAX2", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDKJN","OLDKJN_Sub007"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAX6", "扶養家族データ取込", "SHBAX6", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDKJN","OLDKJN_Sub007"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAX3", "所得税・住民税データ取込", "SHBAX3", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDKJN","OLDKJN_Sub007"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAX4", "社会保険データ取込", "SHBAX4", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDKJN","OLDKJN_Sub007"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAX5", "雇用・労災データ取込", "SHBAX5", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDKJN","OLDKJN_Sub007"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHBAXA", "他システム個人データ取込", "SHBAXA", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDKJN","OLDKJN_Sub007"),

        new(MenuActionType.ProgramCode, "OLDKJN_SHTL11", "基本情報", "SHTL11", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF","OLDKJN","OLDKJN_Sub008"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHTL12", "家族情報", "SHTL12", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF","OLDKJN","OLDKJN_Sub008"),
        new(MenuActionType.ProgramCode, "OLDKJN_SHTL13", "給与・賞与支払方法", "SHTL13", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF","OLDKJN","OLDKJN_Sub008"),

        // 算定決定のサブメニュー項目
        new(MenuActionType.ProgramCode, "SYHKYH_SHEB08", "賃金変動対象者一括検索", "SHEB08", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub001"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHEB02", "月変処理", "SHEB02", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub001"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHEB04", "月変決定更新実施確認", "SHEB04", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub001"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHEB11", "データ事前チェックリスト", "SHEB11", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub002"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHCA26", "賃金管理データ社保区分変更", "SHCA26", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub002"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHEB01", "算定処理", "SHEB01", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub002"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHBAAS", "年間賃金による試算", "SHBAAS", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub002"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHEB09", "算定決定更新実施確認", "SHEB09", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub002"),
        new(MenuActionType.ProgramPdf, "SYHKYH_算定簡単ガイド.pdf", "算定処理簡単ガイド", "算定簡単ガイド.pdf", "" ,"SYHKYH","SYHKYH_Sub002"),

        //「健保厚年」
        new(MenuActionType.ProgramCode, "SYHKYH_SHBA20", "健保厚年資格取得届", "SHBA20", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub003"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHBA23", "被扶養者異動届", "SHBA23", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub003"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHBA22", "扶養事情証明書・収入申告書", "SHBA22", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub003"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHBA24", "住所変更届", "SHBA24", "PRC=,GALLENO=事業所コード,JGYSERCH=3,TODOKE=2,EGOV=OFF,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub003"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHBA32", "70歳到達届", "SHBA32", "PRC=,GALLENO=事業所コード,JGYSERCH=3,TODOKE=2,EGOV=OFF,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub003"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHBA17", "資格喪失証明書(家族脱退用)", "SHBA17", "PRC=,GALLENO=事業所コード,JGYSERCH=3,TODOKE=2,EGOV=OFF,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub003"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHBA06", "健保厚年資格喪失届", "SHBA06", "PRC=,GALLENO=事業所コード,JGYSERCH=3,TODOKE=2,EGOV=OFF,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub003"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHBA15", "資格喪失証明書(脱退連絡票)", "SHBA15", "PRC=,GALLENO=事業所コード,JGYSERCH=3,TODOKE=2,EGOV=OFF,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub003"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHBA24-2", "生年月日変更届", "SHBA24", "PRC=,GALLENO=事業所コード,JGYSERCH=3,TODOKE=3,EGOV=OFF,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub003"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHCB12", "賞与等支払届", "SHCB12", "PRC=,GALLENO=事業所コード,JGYSERCH=3,EGOV=OFF,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub003"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHBA34", "傷病手当金支給申請書", "SHBA34", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub003"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHBA25", "外国人ローマ字氏名届", "SHBA25", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub003"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHBA26", "被保険者区分変更届", "SHBA26", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub003"),

        //「雇用保険」
        new(MenuActionType.ProgramCode, "SYHKYH_SHBA07", "雇用保険資格取得届", "SHBA07", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub004"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHBA12", "雇入通知書", "SHBA12", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub004"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHBA13", "高年齢給付・月額証明書", "SHBA13", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub004"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHBA14", "育児・介護休業申請", "SHBA14", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub004"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHBA08", "雇用保険資格喪失届", "SHBA08", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub004"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHBA09", "離職証明書", "SHBA09", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub004"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHBA31", "個人番号登録・変更届", "SHBA31", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub004"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHBA30", "雇保転勤届", "SHBA30", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub004"),

        //「一般」
        new(MenuActionType.ProgramCode, "SYHKYH_SHBA16", "資格喪失手続 完了報告書", "SHBA16", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub005"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHBA24-3", "氏名変更届", "SHBA24", "PRC=,GALLENO=事業所コード,JGYSERCH=3,TODOKE=1,EGOV=OFF,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub005"),

        // 届出書・通知書のサブメニュー項目
        new(MenuActionType.ProgramCode, "SYHKYH_SHEB05", "事業所宛", "SHEB05", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub006"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHEB06", "個人宛", "SHEB06", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF", "SYHKYH", "SYHKYH_Sub006"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHEB07", "保険料訂正", "SHEB07", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub006"),
        new(MenuActionType.ProgramCode, "SYHKYH_SHEB20", "賞与 事業所宛", "SHEB20", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SYHKYH","SYHKYH_Sub006"),

        // 電子申請のサブメニュー項目
        new(MenuActionType.ProgramCode, "SUBMIT_SHEGB4", "基本情報入力の訂正", "SHEGB4", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SUBMIT","SUBMIT_Sub001"),
        new(MenuActionType.ProgramCode, "SUBMIT_SHEG04", "提出代行に関する証明書", "SHEG04", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SUBMIT","SUBMIT_Sub001"),
        new(MenuActionType.ProgramCode, "SUBMIT_SHEG05", "被保険者の委任状印刷", "SHEG05", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SUBMIT","SUBMIT_Sub001"),

        new(MenuActionType.ProgramCode, "SUBMIT_SHEGB1", "一括申請", "SHEGB1", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SUBMIT","SUBMIT_Sub002"),
        new(MenuActionType.ProgramCode, "SUBMIT_SHEGC1", "社労法務イージアAPI", "SHEGC1", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SUBMIT","SUBMIT_Sub002"),
        new(MenuActionType.ProgramCode, "SUBMIT_SHEGD1", "一括申請済みデータ表示＆削除", "SHEGD1", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SUBMIT","SUBMIT_Sub002"),
        new(MenuActionType.ProgramCode, "SUBMIT_SFEW04", "ロボZero送信待ち一覧", "SFEW04", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SUBMIT","SUBMIT_Sub002"),

        new(MenuActionType.ProgramCode, "SUBMIT_SHMPB1", "マイナポータル申請データ作成", "SHMPB1", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SUBMIT","SUBMIT_Sub003"),
        new(MenuActionType.ProgramCode, "SUBMIT_SHMPC1", "マイナポータル社労法務イージア", "SHMPC1", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SUBMIT","SUBMIT_Sub003"),

        new(MenuActionType.ProgramCode, "SUBMIT_SHEB00", "健保厚年 算定基礎届(CD)", "SHEB00", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SUBMIT","SUBMIT_Sub004"),
        new(MenuActionType.ProgramCode, "SUBMIT_SHBAAG", "健保厚年 取得・喪失月変届(CD)", "SHBAAG", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SUBMIT","SUBMIT_Sub004"),
        new(MenuActionType.ProgramCode, "SUBMIT_SHCB12", "健保厚年 賞与等支払届(CD)", "SHCB12", "PRC=,GALLENO=事業所コード,JGYSERCH=3,EGOV=ON,NSYS=OFF" ,"SUBMIT","SUBMIT_Sub004"),
        new(MenuActionType.ProgramCode, "SUBMIT_SHBAAK", "雇保 資格取得･喪失転勤届(CD)", "SHBAAK", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SUBMIT","SUBMIT_Sub004"),

        new(MenuActionType.ProgramCode, "SUBMIT_SHXB01", "申請フロッピーラベル印刷", "SHXB01", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SUBMIT","SUBMIT_Sub005"),
        new(MenuActionType.ProgramCode, "SUBMIT_ShUnZipTool", "公文書等ZIPの解凍", "ShUnZipTool", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"SUBMIT","SUBMIT_Sub005"),

        // 賃金管理データ入力のサブメニュー項目
        new(MenuActionType.ProgramCode, "WAGES_SHCA22", "賃金台帳作成型 手入力", "SHCA22", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"WAGES","WAGES_Sub001"),
        new(MenuActionType.ProgramCode, "WAGES_SHCA21", "年調・社保・労保型 手入力", "SHCA21", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"WAGES","WAGES_Sub001"),

        new(MenuActionType.ProgramCode, "WAGES_SHCA25", "賃金管理データ 給与支給日 変更", "SHCA25", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"WAGES","WAGES_Sub002"),
        new(MenuActionType.ProgramCode, "WAGES_SHCA26", "賃金管理データ 各種区分 一覧変更", "SHCA26", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"WAGES","WAGES_Sub002"),
        new(MenuActionType.ProgramCode, "WAGES_SHCA20", "賃金管理データ 標準報酬月額 訂正", "SHCA20", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"WAGES","WAGES_Sub002"),
        new(MenuActionType.ProgramCode, "WAGES_SHCB10", "賞与 賃金管理データ 訂正", "SHCB10", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"WAGES","WAGES_Sub002"),

        // 賃金台帳のサブメニュー項目
        new(MenuActionType.ProgramCode, "WAGES_SHCA23", "賃金台帳", "SHCA23", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF","WAGES","WAGES_Sub003"),
        new(MenuActionType.ProgramCode, "WAGES_SHCA28", "賃金台帳印刷2(印刷項目指定)", "SHCA28", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"WAGES","WAGES_Sub003"),
        new(MenuActionType.ProgramCode, "WAGES_SHCA24", "事業所月別賃金台帳", "SHCA24", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"WAGES","WAGES_Sub003"),
        new(MenuActionType.ProgramCode, "WAGES_SHCC11", "社保労保型賃金データチェックリスト", "SHCC11", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"WAGES","WAGES_Sub003"),
        new(MenuActionType.ProgramCode, "WAGES_SHCC12", "年末調整型賃金データチェックリスト", "SHCC12", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"WAGES","WAGES_Sub003"),

        // 賃金管理データ編集のサブメニュー項目
        new(MenuActionType.ProgramCode, "WAGES_SHCA27", "賃金管理データ 月度移動処理", "SHCA27", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"WAGES","WAGES_Sub004"),
        new(MenuActionType.ProgramCode, "WAGES_SHCA52", "賃金台帳 項目位置変更(月度指定)", "SHCA52", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"WAGES","WAGES_Sub004"),
        new(MenuActionType.ProgramCode, "WAGES_SHCA53", "賃金管理データ 合算処理", "SHCA53", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"WAGES","WAGES_Sub004"),

        //「出力」
        new(MenuActionType.ProgramCode, "WAGES_SHXA43", "賃金管理データ出力", "SHXA43", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"WAGES","WAGES_Sub005"),
        new(MenuActionType.ProgramCode, "WAGES_SHXA45", "事業所別賃金管理出力", "SHXA45", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"WAGES","WAGES_Sub005"),

        //「取込み」
        new(MenuActionType.ProgramCode, "WAGES_SHCA62", "年調・社保型 賃金管理データ取込", "SHCA62", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"WAGES","WAGES_Sub005"),
        new(MenuActionType.ProgramCode, "WAGES_SHCA63", "台帳作成型 賃金管理データ取込", "SHCA63", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"WAGES","WAGES_Sub005"),
        new(MenuActionType.ProgramCode, "WAGES_SHCB22", "賞与賃金管理データ取込", "SHCB22", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"WAGES","WAGES_Sub005"),
        new(MenuActionType.ProgramCode, "WAGES_SHCAXA", "他システム賃金管理データ取込", "SHCAXA", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"WAGES","WAGES_Sub005"),

        // 給与封入・明細印刷・振込のサブメニュー項目
        /////「設定」
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA01", "給与項目設定", "SHCA01", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub001"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA05", "給与明細 印刷書式設定", "SHCA05", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub001"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA02", "給与体系固定値設定", "SHCA02", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub001"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA03A", "個人給与固定値設定(一覧形式)", "SHCA03A", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub001"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA03", "個人給与固定値設定(1人形式)", "SHCA03", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub001"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA10", "不就労控除設定", "SHCA10", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub001"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA11", "精皆勤手当設定", "SHCA11", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub001"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA12", "家族手当額設定", "SHCA12", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub001"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHAA08", "職位手当額設定", "SHAA08", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub001"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHAA09", "資格手当額設定", "SHAA09", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub001"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHAA10", "住居手当額設定", "SHAA10", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub001"),

        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHBAA9", "基本給一覧形式訂正", "SHBAA9", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub001"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHBAA8", "住民税一覧形式訂正", "SHBAA8", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub001"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHBAAQ", "通勤手当一覧入力", "SHBAAQ", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub001"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHAA05", "事業所年間所定労働登録", "SHAA05", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub001"),

        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHBAA6", "年次有給休暇付与設定", "SHBAA6", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub002"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHBAA7", "有給休暇付与処理", "SHBAA7", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub002"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHDA01", "年次有給休暇管理簿", "SHDA01", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub002"),

        // 給与計算のサブメニュー項目
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA04", "月例データ入力 & 給与計算", "SHCA04", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub003"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA09", "賃金管理データ作成＆金種表印刷", "SHCA09", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub003"),

        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCC01", "給与月例データ入力票印刷", "SHCC01", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub003"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCC05", "給与月例データ入力連絡票印刷", "SHCC05", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub003"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCC02", "給与月例データ入力チェック票印刷", "SHCC02", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub003"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA61", "月例入力項目エクセル表の出力", "SHCA61", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub003"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA60", "月例入力項目データの取り込み", "SHCA60", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub003"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA64", "個人固定値の取込＆エクセル出力", "SHCA64", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub003"),

        // 給与明細のサブメニュー項目
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCC03", "給与支給明細一覧表", "SHCC03", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub004"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCC04", "給与支給明細一覧表2(部門計対応)", "SHCC04", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub004"),

        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA06", "給与支給明細書", "SHCA06", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub004"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA16", "給与支給明細書2(項目詰対応)", "SHCA16", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub004"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHXA15", "給与明細備考登録", "SHXA15", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub004"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA08", "給与袋(茶封筒)", "SHCA08", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub004"),

        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA07", "給与銀行振込依頼書", "SHCA07", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub004"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA31", "給与銀行振込用全銀データ作成", "SHCA31", "PRC=,GALLENO=事業所コード,JGYSERCH=3,KSKBN=K,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub004"),

        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA29", "給与体系合算一覧表", "SHCA29", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub004"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA24", "事業所・月別 賃金台帳", "SHCA24", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub004"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCC06", "給与賃金台帳", "SHCC06", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub004"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA17", "支払月別 住民税一覧表", "SHCA17", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub004"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA51", "給与項目チェックリスト", "SHCA51", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub004"),

        new(MenuActionType.ProgramCode, "OLDPAYMENT_SFEW09", "勤怠システム連携", "SFEW09", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub005"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SFEW08", "Robo-Zeroキュール", "SFEW08", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub005"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHWL00", "Meisai-Zero・明細L", "SHWL00", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub005"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHCA41", "給与額試算", "SHCA41", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub005"),

        //「抽出」
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHXA44", "給与明細データ出力", "SHXA44", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDPAYMENT","OLDPAYMENT_Sub006"),
        new(MenuActionType.ProgramCode, "OLDPAYMENT_SHTL21", "給与支給明細等", "SHTL21", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF", "OLDPAYMENT", "OLDPAYMENT_Sub007"),

        // 賞与封入・明細印刷･・振込のサブメニュー項目
        /////「設定」
        new(MenuActionType.ProgramCode, "BONUS_SHCB01A", "賞与項目設定", "SHCB01A", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"BONUS","BONUS_Sub001"),
        new(MenuActionType.ProgramCode, "BONUS_SHCB11", "賞与明細 印刷書式 設定", "SHCB11", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"BONUS","BONUS_Sub001"),

        new(MenuActionType.ProgramCode, "BONUS_SHCB02A", "賞与計算前処理(税率等設定)", "SHCB02A", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"BONUS","BONUS_Sub002"),

        new(MenuActionType.ProgramCode, "BONUS_SHCB21", "入力項目表Excel出力", "SHCB21", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"BONUS","BONUS_Sub002"),
        new(MenuActionType.ProgramCode, "BONUS_SHCB20", "入力項目データの取込", "SHCB20", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"BONUS","BONUS_Sub002"),

        new(MenuActionType.ProgramCode, "BONUS_SHCB03A", "賞与計算(金額入力)", "SHCB03A", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"BONUS","BONUS_Sub002"),
        new(MenuActionType.ProgramCode, "BONUS_SHCB04", "賃金管理データ作成＆金種表印刷", "SHCB04", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"BONUS","BONUS_Sub002"),

        new(MenuActionType.ProgramCode, "BONUS_SHCB07", "賞与明細一覧表", "SHCB07", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"BONUS","BONUS_Sub003"),
        new(MenuActionType.ProgramCode, "BONUS_SHCB09", "賞与明細一覧表2(部門計対応)", "SHCB09", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"BONUS","BONUS_Sub003"),

        new(MenuActionType.ProgramCode, "BONUS_SHCB06", "賞与明細書", "SHCB06", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"BONUS","BONUS_Sub003"),
        new(MenuActionType.ProgramCode, "BONUS_SHCB16", "賞与明細書2(項目詰対応)", "SHCB16", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"BONUS","BONUS_Sub003"),
        new(MenuActionType.ProgramCode, "BONUS_SHXA15", "賞与明細備考登録", "SHXA15", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"BONUS","BONUS_Sub003"),
        new(MenuActionType.ProgramCode, "BONUS_SHCA08", "賞与袋(茶封筒)", "SHCA08", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"BONUS","BONUS_Sub003"),

        new(MenuActionType.ProgramCode, "BONUS_SHCA07", "賞与 銀行振込依頼書", "SHCA07", "PRC=,GALLENO=事業所コード,JGYSERCH=3,KSKBN=S,NSYS=OFF" ,"BONUS","BONUS_Sub003"),
        new(MenuActionType.ProgramCode, "BONUS_SHCB31", "賞与銀行振込用 全銀データ作成", "SHCB31", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"BONUS","BONUS_Sub003"),
        new(MenuActionType.ProgramCode, "BONUS_SHXB01", "FD申請フロッピーラベル印刷", "SHXB01", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"BONUS","BONUS_Sub003"),

        new(MenuActionType.ProgramCode, "BONUS_SHWL00", "Meisai-Zero・明細L", "SHWL00", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"BONUS","BONUS_Sub004"),
        new(MenuActionType.ProgramCode, "BONUS_SHCB12", "健保厚年 賞与等支払届 印刷", "SHCB12", "PRC=,GALLENO=事業所コード,JGYSERCH=3,EGOV=OFF,NSYS=OFF" ,"BONUS","BONUS_Sub004"),
        new(MenuActionType.ProgramCode, "BONUS_SHCA42", "賞与額試算", "SHCA42", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"BONUS","BONUS_Sub004"),

        //「抽出」
        new(MenuActionType.ProgramCode, "BONUS_SHXA50", "賞与明細データ出力", "SHXA50", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"BONUS","BONUS_Sub005"),
        new(MenuActionType.ProgramCode, "BONUS_SHTL22", "賞与支給明細等", "SHTL22", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"BONUS","BONUS_Sub006"),

        // 年末調整のサブメニュー項目
        ///「設定」
        new(MenuActionType.ProgramCode, "NENCHO_SHNA16", "事前賃金データチェックリスト印刷", "SHNA16", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub001"),
        new(MenuActionType.ProgramCode, "NENCHO_SHNA21", "扶養家族年齢検索(老人・特定扶養)", "SHNA21", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub001"),
        new(MenuActionType.ProgramCode, "NENCHO_SHNA31", "扶養控除・保険料控除申告書", "SHNA31", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub001"),

        ///「更新」
        new(MenuActionType.ProgramCode, "NENCHO_SHNA03", "年末調整基本データ作成", "SHNA03", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub002"),
        new(MenuActionType.ProgramCode, "NENCHO_SHNA04", "年末調整給与データ作成", "SHNA04", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub002"),
        new(MenuActionType.ProgramCode, "NENCHO_SHNA05", "年末調整データ入力", "SHNA05", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub002"),
        new(MenuActionType.ProgramCode, "NENCHO_SHNA25", "年調個人 市区町村コード一括訂正", "SHNA25", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub002"),
        new(MenuActionType.ProgramCode, "NENCHO_SHNA08", "年末調整チェック一覧表印刷", "SHNA08", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub002"),
        new(MenuActionType.ProgramCode, "NENCHO_SHNA07", "年末調整年税額算出", "SHNA07", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub002"),
        new(MenuActionType.ProgramCode, "NENCHO_SHNA06", "年末調整年税額確認", "SHNA06", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub002"),
        new(MenuActionType.ProgramCode, "NENCHO_SHNA09", "年末調整一覧表印刷", "SHNA09", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub002"),

        new(MenuActionType.ProgramCode, "NENCHO_SHNA13", "年末調整額算入処理", "SHNA13", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub003"),
        new(MenuActionType.ProgramCode, "NENCHO_SHCA09", "給与賃金管理データ更新(給与算入時)", "SHCA09", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub003"),
        new(MenuActionType.ProgramCode, "NENCHO_SHCB04", "賞与賃金管理データ更新(賞与算入時)", "SHCB04", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub003"),

        ///「個人入力」
        new(MenuActionType.ProgramCode, "NENCHO_SHNA15", "金額のクリアー", "SHNA15", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub004"),
        new(MenuActionType.ProgramCode, "NENCHO_SHNA01", "報酬等の入力＆印刷", "SHNA01", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub004"),
        new(MenuActionType.ProgramCode, "NENCHO_SHNA02", "不動産等の入力＆印刷", "SHNA02", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub004"),

        //「印刷」
        new(MenuActionType.ProgramCode, "NENCHO_SHNA14", "個人別明細票", "SHNA14", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub005"),
        new(MenuActionType.ProgramCode, "NENCHO_SHNA11N", "源泉徴収票", "SHNA11N", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub005"),
        new(MenuActionType.ProgramCode, "NENCHO_SHNA12", "給与支払報告書(総括表)", "SHNA12", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub005"),
        new(MenuActionType.ProgramCode, "NENCHO_SHNA18", "給与支払報告書ファイル作成", "SHNA18", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub005"),
        new(MenuActionType.ProgramCode, "NENCHO_SHNA10", "源泉徴収簿", "SHNA10", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub005"),
        new(MenuActionType.ProgramCode, "NENCHO_SHNA22", "法定調書用集計表", "SHNA22", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub005"),
        new(MenuActionType.ProgramCode, "NENCHO_SHNA23", "給与・賞与支払状況合計表", "SHNA23", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub005"),
        new(MenuActionType.ProgramCode, "NENCHO_SHNA17", "市区町村宛名ラベル", "SHNA17", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"NENCHO","NENCHO_Sub005"),

        new(MenuActionType.ProgramPdf, "NENCHO_年調簡単ガイド.pdf", "年末調整の簡単ガイド", "年調簡単ガイド.pdf", "","NENCHO","NENCHO_Sub006"),

        // 労働保険料申告・納付のサブメニュー項目
        /////「設定」
        new(MenuActionType.ProgramCode, "ROUHO_SHFA04", "第1種特別加入者登録", "SHFA04", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"ROUHO","ROUHO_Sub001"),
        new(MenuActionType.ProgramCode, "ROUHO_SHFA25", "加入者一覧表印刷", "SHFA25", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"ROUHO","ROUHO_Sub001"),
        new(MenuActionType.ProgramCode, "ROUHO_SHFA44", "月数再設定＆日額訂正", "SHFA44", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"ROUHO","ROUHO_Sub001"),

        new(MenuActionType.ProgramCode, "ROUHO_SHFA03", "開始入力", "SHFA03", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"ROUHO","ROUHO_Sub002"),
        new(MenuActionType.ProgramCode, "ROUHO_SHFA05", "完了入力", "SHFA05", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"ROUHO","ROUHO_Sub002"),

        /////「更新」
        new(MenuActionType.ProgramCode, "ROUHO_SHFA91", "基本データ作成(指定年度分)", "SHFA91", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF" ,"ROUHO","ROUHO_Sub003"),
        new(MenuActionType.ProgramCode, "ROUHO_SHFA26", "事業所別チェックリスト印刷", "SHFA26", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF" ,"ROUHO","ROUHO_Sub003"),
        new(MenuActionType.ProgramCode, "ROUHO_SHFA06", "一括有期事業集計・印刷", "SHFA06", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"ROUHO","ROUHO_Sub003"),
        new(MenuActionType.ProgramCode, "ROUHO_SHFA07", "労働保険賃金集計", "SHFA07", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"ROUHO","ROUHO_Sub003"),
        new(MenuActionType.ProgramCode, "ROUHO_SHFA71", "予備欄＆申告済概算入力", "SHFA71", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"ROUHO","ROUHO_Sub003"),
        new(MenuActionType.ProgramCode, "ROUHO_SHFA72", "賃等報告印刷用 高年齢者氏名確認", "SHFA72", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"ROUHO","ROUHO_Sub003"),
        new(MenuActionType.ProgramCode, "ROUHO_SHFA09", "算定基礎 賃金調査資料 印刷", "SHFA09", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"ROUHO","ROUHO_Sub003"),
        new(MenuActionType.ProgramCode, "ROUHO_SHFA08", "算定基礎 賃金入力報告書 印刷", "SHFA08", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"ROUHO","ROUHO_Sub003"),
        new(MenuActionType.ProgramCode, "ROUHO_SHFA41", "算定基礎 賃金報告書 連続 印刷", "SHFA41", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"ROUHO","ROUHO_Sub003"),
        new(MenuActionType.ProgramCode, "ROUHO_SHFA10", "保険料算出＆申告書印刷", "SHFA10", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"ROUHO","ROUHO_Sub003"),

        new(MenuActionType.ProgramCode, "ROUHO_SHFA60", "労働保険成立届・委託解除届等", "SHFA60", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"ROUHO","ROUHO_Sub004"),
        new(MenuActionType.ProgramCode, "ROUHO_SHFA29", "労働保険関係チェックリスト", "SHFA29", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF" ,"ROUHO","ROUHO_Sub004"),
        new(MenuActionType.ProgramCode, "ROUHO_SHCC13", "月別労保賃金チェックリスト", "SHCC13", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF" ,"ROUHO","ROUHO_Sub004"),
        new(MenuActionType.ProgramCode, "ROUHO_SHFA90", "月別被保険者区分チェックリスト", "SHFA90", "PRC=,GALLENO=事業所コード,JGYSERCH=1,NSYS=OFF" ,"ROUHO","ROUHO_Sub004"),

        new(MenuActionType.ProgramCode, "ROUHO_SHEGE1", "一括申請(労働保険適用徴収)", "SHEGE1", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"ROUHO","ROUHO_Sub005"),

        /////「記号レンジ別労保月別集計区分訂正」
        new(MenuActionType.ProgramCode, "ROUHO_SHFA51", "個人別にて訂正", "SHFA51", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"ROUHO","ROUHO_Sub006"),
        new(MenuActionType.ProgramCode, "ROUHO_SHFA50", "月度別にて訂正", "SHFA50", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"ROUHO","ROUHO_Sub006"),
        new(MenuActionType.ProgramCode, "ROUHO_SHFA92", "区分別にて訂正", "SHFA92", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"ROUHO","ROUHO_Sub006"),

        new(MenuActionType.ProgramPdf, "ROUHO_労働保険簡単ガイド.pdf", "年度更新の簡単ガイド", "労働保険簡単ガイド.pdf", "","ROUHO","ROUHO_Sub007"),


        // 事務組合のサブメニュー項目
        /////「設定」
        new(MenuActionType.ProgramCode, "JIMUKUMI_SHFA04", "第1種特別加入者登録", "SHFA04", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUKUMI","JIMUKUMI_Sub001"),
        new(MenuActionType.ProgramCode, "JIMUKUMI_SHFA25", "加入者一覧表印刷", "SHFA25", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUKUMI","JIMUKUMI_Sub001"),
        new(MenuActionType.ProgramCode, "JIMUKUMI_SHFA44", "月数再設定＆日額訂正", "SHFA44", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUKUMI","JIMUKUMI_Sub001"),

        /////「更新」
        new(MenuActionType.ProgramCode, "JIMUKUMI_SHFA30", "団体登録", "SHFA30", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUKUMI","JIMUKUMI_Sub002"),
        new(MenuActionType.ProgramCode, "JIMUKUMI_SHFA31", "第2種特別加入者登録", "SHFA31", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUKUMI","JIMUKUMI_Sub002"),
        new(MenuActionType.ProgramCode, "JIMUKUMI_SHFA32", "日額一覧形式訂正", "SHFA32", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUKUMI","JIMUKUMI_Sub002"),
        new(MenuActionType.ProgramCode, "JIMUKUMI_SHFA33", "保険料算出", "SHFA33", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUKUMI","JIMUKUMI_Sub002"),
        new(MenuActionType.ProgramCode, "JIMUKUMI_SHFA34", "納入通知書等印刷", "SHFA34", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUKUMI","JIMUKUMI_Sub002"),
        new(MenuActionType.ProgramCode, "JIMUKUMI_SHFA35", "申告書印刷", "SHFA35", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUKUMI","JIMUKUMI_Sub002"),
        new(MenuActionType.ProgramCode, "JIMUKUMI_SHFA36", "納付簿印刷", "SHFA36", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUKUMI","JIMUKUMI_Sub002"),

        /////「処理」

        new(MenuActionType.ProgramCode, "JIMUKUMI_SHFA03", "開始入力", "SHFA03", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUKUMI","JIMUKUMI_Sub003"),
        new(MenuActionType.ProgramCode, "JIMUKUMI_SHFA05", "完了入力", "SHFA05", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUKUMI","JIMUKUMI_Sub003"),

        /////「帳簿」
        new(MenuActionType.ProgramCode, "JIMUKUMI_SHFA65", "被保険者届出事務処理簿(様式18号)", "SHFA65", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUKUMI","JIMUKUMI_Sub004"),

        /////「届書」
        new(MenuActionType.ProgramCode, "JIMUKUMI_SHFA60", "労働保険成立届・委託解除届等", "SHFA60", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUKUMI","JIMUKUMI_Sub005"),

        /////「その他」
        new(MenuActionType.ProgramCode, "JIMUKUMI_SHAB01", "事業所一覧表", "SHAB01", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUKUMI","JIMUKUMI_Sub005"),
        new(MenuActionType.ProgramCode, "JIMUKUMI_SHAC01", "宛名ラベル", "SHAC01", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUKUMI","JIMUKUMI_Sub005"),

        // 年度更新のサブメニュー項目
        /////「確認」
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA29", "労働保険関係 チェックリスト", "SHFA29", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub001"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHCC13", "月別労保賃金データ チェックリスト", "SHCC13", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub001"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA90", "月別被保険者区分 チェックリスト", "SHFA90", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub001"),

        /////「処理」
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA91", "基本データ作成(指定年度分)", "SHFA91", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub002"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA26", "事業所別チェックリスト印刷", "SHFA26", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub002"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA07", "労働保険賃金集計", "SHFA07", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub002"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA06", "一括有期事業集計・印刷", "SHFA06", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub002"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA71", "予備欄＆申告済概算入力", "SHFA71", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub002"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA72", "賃等報告印刷用高年齢者氏名確認", "SHFA72", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub002"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA09", "算定基礎 賃金調査資料印刷", "SHFA09", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub002"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA08", "算定基礎 賃金入力報告書 印刷", "SHFA08", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub002"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA41", "算定基礎 賃金報告書連続 印刷", "SHFA41", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub002"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA10", "保険料算出＆申告書印刷", "SHFA10", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub002"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA27", "労働保険料集計＆管理一覧表印刷", "SHFA27", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub002"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA24", "申告書印刷(事組・非メリット用)", "SHFA24", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub002"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFZ04", "年度更新 支払方法チェック", "SHFZ04", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub002"),

        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA51", "労保月別集計区分訂正(個人別)", "SHFA51", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub003"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA50", "労保月別集計区分訂正(月度別)", "SHFA50", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub003"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA92", "労保月別集計区分訂正(区分別)", "SHFA92", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub003"),

        /////「帳票」
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA11", "建設・賃金データ書込票", "SHFA11", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub004"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA42", "［継続］連絡表(6号甲)", "SHFA42", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub004"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA43", "［一括有期］連絡表(6号乙)", "SHFA43", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub004"),

        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA12", "納入通知書B5縦(組機7号)", "SHFA12", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub005"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA14", "口座振替･振替不能通知ハガキ(14甲･17)", "SHFA14", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub005"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA17", "銀行振込依頼書(赤4連)", "SHFA17", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub005"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA20", "保険料申告書内訳(組機10号)", "SHFA20", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub005"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA21", "申告書内訳総括表(組機9号)", "SHFA21", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub005"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA23", "処理委託事業主名簿(組機4号)", "SHFA23", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub005"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA22", "徴収及び納付簿(組機11号)", "SHFA22", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub005"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA19", "請求額一覧表(組機13号)", "SHFA19", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub005"),

        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA13", "納入通知書ハガキ(組機14号乙)", "SHFA13", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub005"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA16", "請求額総合一覧表(組機15号流用)", "SHFA16", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub005"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA15", "口座振替結果明細表(組機15号)", "SHFA15", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub005"),
        new(MenuActionType.ProgramCode, "JIMUNEN_SHFA18", "保険料等領収ハガキ(組機16号)", "SHFA18", "PRC=,GALLENO=事業所コード,JGYSERCH=3,NSYS=OFF" ,"JIMUNEN","JIMUNEN_Sub005"),

        // 社協報酬請求のサブメニュー項目
        ///「報酬請求設定」
        new(MenuActionType.ProgramCode, "REWARD_SHKA01", "請求事務所登録", "SHKA01", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"REWARD","REWARD_Sub001"),
        new(MenuActionType.ProgramCode, "REWARD_SHKA02", "請求振込先登録", "SHKA02", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"REWARD","REWARD_Sub001"),
        new(MenuActionType.ProgramCode, "REWARD_SHKA04", "請求項目登録", "SHKA04", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"REWARD","REWARD_Sub001"),
        new(MenuActionType.ProgramCode, "REWARD_SHKA03", "請求先事業所登録", "SHKA03", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"REWARD","REWARD_Sub001"),
        new(MenuActionType.ProgramCode, "REWARD_SHKA05", "事業所請求項目登録", "SHKA05", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"REWARD","REWARD_Sub001"),

        ///「報酬請求更新処理」
        new(MenuActionType.ProgramCode, "REWARD_SHKA16", "請求書作成", "SHKA16", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"REWARD","REWARD_Sub002"),
        new(MenuActionType.ProgramCode, "REWARD_SHKA18", "インボイス対応請求書発行", "SHKA18", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"REWARD","REWARD_Sub002"),
        new(MenuActionType.ProgramCode, "REWARD_SHKA08", "入金処理", "SHKA08", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"REWARD","REWARD_Sub002"),
        new(MenuActionType.ProgramCode, "REWARD_SHKA17", "請求書印字用請求残高更新", "SHKA17", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"REWARD","REWARD_Sub002"),

        ///「報酬請求一覧表」
        new(MenuActionType.ProgramCode, "REWARD_SHKA11", "報酬請求一覧表", "SHKA11", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"REWARD","REWARD_Sub003"),
        new(MenuActionType.ProgramCode, "REWARD_SHKA09", "請求残高確認", "SHKA09", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"REWARD","REWARD_Sub003"),
        new(MenuActionType.ProgramCode, "REWARD_SHKA10", "請求年累計表", "SHKA10", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"REWARD","REWARD_Sub003"),

        ///「バックアップ･削除」
        new(MenuActionType.ProgramCode, "REWARD_SHXA53", "請求データ月度指定バックアップ＆削除", "SHXA53", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"REWARD","REWARD_Sub004"),
        new(MenuActionType.ProgramCode, "REWARD_SHXA54", "請求データ月度指定復元", "SHXA54", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"REWARD","REWARD_Sub004"),

        // 労働基準法関係のサブメニュー項目
        new(MenuActionType.ProgramCode, "ROUROU_SHAAB1", "36協定届", "SHAAB1", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"ROUROU","ROUROU_Sub001"),
        new(MenuActionType.ProgramCode, "ROUROU_SHAAB2N", "36協定届(建設事業・運送業)", "SHAAB2N", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"ROUROU","ROUROU_Sub001"),
        new(MenuActionType.ProgramCode, "ROUROU_SHAAB3", "36協定届(医業)", "SHAAB3", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"ROUROU","ROUROU_Sub001"),
        new(MenuActionType.ProgramCode, "ROUROU_SHAAC1", "カレンダー", "SHAAC1", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"ROUROU","ROUROU_Sub001"),
        new(MenuActionType.ProgramCode, "ROUROU_SHAAC2", "1年単位の変形労働時間制に関する協定届", "SHAAC2", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"ROUROU","ROUROU_Sub001"),

        new(MenuActionType.ProgramCode, "ROUROU_SHAAD6A", "労働者死傷病報告書", "SHAAD6A", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"ROUROU","ROUROU_Sub002"),

        new(MenuActionType.ProgramCode, "ROUROU_SHAAD1", "給付請求書【第5号】", "SHAAD1", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"ROUROU","ROUROU_Sub003"),
        new(MenuActionType.ProgramCode, "ROUROU_SHAAD2", "指定病院等変更届【第6号】", "SHAAD2", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"ROUROU","ROUROU_Sub003"),
        new(MenuActionType.ProgramCode, "ROUROU_SHAAD3", "費用請求書【第7号】", "SHAAD3", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"ROUROU","ROUROU_Sub003"),
        new(MenuActionType.ProgramCode, "ROUROU_SHAAD4", "支給請求書・申請書【第8号】", "SHAAD4", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"ROUROU","ROUROU_Sub003"),
        new(MenuActionType.ProgramCode, "ROUROU_SHAAD5", "障害支給請求書・申請書【第10号】", "SHAAD5", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"ROUROU","ROUROU_Sub003"),

        new(MenuActionType.ProgramCode, "ROUROU_SHAAD8", "給付請求書【第16号の3】", "SHAAD8", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"ROUROU","ROUROU_Sub004"),
        new(MenuActionType.ProgramCode, "ROUROU_SHAAD9", "指定病院等変更届【第16号の4】", "SHAAD9", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"ROUROU","ROUROU_Sub004"),
        new(MenuActionType.ProgramCode, "ROUROU_SHAADA", "費用請求書【第16号の5】", "SHAADA", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"ROUROU","ROUROU_Sub004"),
        new(MenuActionType.ProgramCode, "ROUROU_SHAADB", "支給請求書・申請書【第16号の6】", "SHAADB", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"ROUROU","ROUROU_Sub004"),
        new(MenuActionType.ProgramCode, "ROUROU_SHAADC", "支給請求書・申請書【第16号の7】", "SHAADC", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"ROUROU","ROUROU_Sub004"),

        new(MenuActionType.ProgramCode, "ROUROU_SHEGG1", "一括申請(労働者死傷病報告書)", "SHEGG1", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"ROUROU","ROUROU_Sub005"),
        new(MenuActionType.ProgramCode, "ROUROU_SHEGI1", "一括申請(36協定届)", "SHEGI1", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"ROUROU","ROUROU_Sub005"),

        new(MenuActionType.ProgramPdf, "ROUROU_労使協定労災申請.pdf", "操作手順書(PDF)", "労使協定労災申請.pdf","","ROUROU","ROUROU_Sub006"),

        // 共通情報データベースのサブメニュー項目
        new(MenuActionType.ProgramCode, "OLDCMN_SHXA00", "ユーザー情報登録", "SHXA00", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDCMN","OLDCMN_Sub001"),
        new(MenuActionType.ProgramCode, "OLDCMN_SHXA04", "年金事務所登録", "SHXA04", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDCMN","OLDCMN_Sub001"),
        new(MenuActionType.ProgramCode, "OLDCMN_SHXA05", "税務署登録", "SHXA05", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDCMN","OLDCMN_Sub001"),
        new(MenuActionType.ProgramCode, "OLDCMN_SHXA01", "労働局登録", "SHXA01", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDCMN","OLDCMN_Sub001"),
        new(MenuActionType.ProgramCode, "OLDCMN_SHXA02", "労働基準監督署登録", "SHXA02", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDCMN","OLDCMN_Sub001"),
        new(MenuActionType.ProgramCode, "OLDCMN_SHXA03", "公共職業安定所登録", "SHXA03", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDCMN","OLDCMN_Sub001"),
        new(MenuActionType.ProgramCode, "OLDCMN_SHXA10", "市区町村マスタ登録", "SHXA10", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDCMN","OLDCMN_Sub001"),
        new(MenuActionType.ProgramCode, "OLDCMN_SHXA09", "共通銀行マスタ登録", "SHXA09", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDCMN","OLDCMN_Sub001"),

        new(MenuActionType.ProgramCode, "OLDCMN_SHXA12", "社会保険料率設定", "SHXA12", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDCMN","OLDCMN_Sub002"),
        new(MenuActionType.ProgramCode, "OLDCMN_SHXA13", "非課税限度額変更", "SHXA13", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDCMN","OLDCMN_Sub002"),
        new(MenuActionType.ProgramCode, "OLDCMN_SHXA11", "住民税控除月の設定", "SHXA11", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDCMN","OLDCMN_Sub002"),
        new(MenuActionType.ProgramCode, "OLDCMN_SHXA16", "雇用保険料率の確認", "SHXA16", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDCMN","OLDCMN_Sub002"),
        new(MenuActionType.ProgramCode, "OLDCMN_SHXA17", "労災保険料率の確認", "SHXA17", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDCMN","OLDCMN_Sub002"),
        new(MenuActionType.ProgramCode, "OLDCMN_SHXA18", "第2種特別加入保険料率の確認", "SHXA18", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDCMN","OLDCMN_Sub002"),

        new(MenuActionType.ProgramCode, "OLDCMN_SHXA07", "健康保険組合登録", "SHXA07", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDCMN","OLDCMN_Sub003"),
        new(MenuActionType.ProgramCode, "OLDCMN_SHXA08", "厚生年金基金団体登録", "SHXA08", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDCMN","OLDCMN_Sub003"),
        new(MenuActionType.ProgramCode, "OLDCMN_SHXA06", "労働保険事務組合登録", "SHXA06", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDCMN","OLDCMN_Sub003"),
        new(MenuActionType.ProgramCode, "OLDCMN_SHXA14", "事務組合銀行登録（20銀行）", "SHXA14", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDCMN","OLDCMN_Sub003"),
        new(MenuActionType.ProgramCode, "OLDCMN_SHXAXA", "他システム銀行・支店データ取込", "SHXAXA", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDCMN","OLDCMN_Sub004"),
        new(MenuActionType.ProgramCode, "OLDCMN_SHXAXB", "他システム市区町村データ取込", "SHXAXB", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"OLDCMN","OLDCMN_Sub004"),

        // バックアップ･復元･再編成のサブメニュー項目
        /////「バックアップ」
        new(MenuActionType.ProgramCode, "HOSHU_SHXA21V", "データベースバックアップ", "SHXA21V", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub001"),
        new(MenuActionType.ProgramCode, "HOSHU_SHXA36", "事業所データ バックアップ＆削除", "SHXA36", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub001"),
        new(MenuActionType.ProgramCode, "HOSHU_SHXA38", "個人データ バックアップ＆削除", "SHXA38", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub001"),
        new(MenuActionType.ProgramCode, "HOSHU_SHXA34", "賃金管理 月度指定バックアップ＆削除", "SHXA34", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub001"),
        new(MenuActionType.ProgramCode, "HOSHU_SHXA33", "給与明細 月度指定バックアップ＆削除", "SHXA33", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub001"),
        new(MenuActionType.ProgramCode, "HOSHU_SHXA35", "賞与明細 月度指定バックアップ＆削除", "SHXA35", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub001"),
        new(MenuActionType.ProgramCode, "HOSHU_SHXA28", "帳票設定 バックアップ", "SHXA28", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub001"),
        new(MenuActionType.ProgramCode, "HOSHU_SHXC01", "メモ・メニュー条件設定バックアップ", "SHXC01", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub001"),

        /////「復元」
        new(MenuActionType.ProgramCode, "HOSHU_SHXA22", "データベース復元", "SHXA22", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub002"),
        new(MenuActionType.ProgramCode, "HOSHU_SHXA37", "事業所データ復元", "SHXA37", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub002"),
        new(MenuActionType.ProgramCode, "HOSHU_SHXA39", "個人データ復元", "SHXA39", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub002"),
        new(MenuActionType.ProgramCode, "HOSHU_SHXA48", "賃金管理 月度指定復元", "SHXA48", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub002"),
        new(MenuActionType.ProgramCode, "HOSHU_SHXA47", "給与明細 月度指定復元", "SHXA47", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub002"),
        new(MenuActionType.ProgramCode, "HOSHU_SHXA49", "賞与明細 月度指定復元", "SHXA49", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub002"),
        new(MenuActionType.ProgramCode, "HOSHU_SHXA29", "帳票設定 復元", "SHXA29", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub002"),
        new(MenuActionType.ProgramCode, "HOSHU_SHXC02", "メモ・メニュー・条件設定復元", "SHXC02", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub002"),
        new(MenuActionType.ProgramCode, "HOSHU_SHXA80", "共通情報データベース選択復元", "SHXA80", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub002"),

        /////「再編成」
        new(MenuActionType.ProgramCode, "HOSHU_SHXA23V", "データベース再編成処理", "SHXA23V", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub003"),
        new(MenuActionType.ProgramCode, "HOSHU_SHXA24", "全データベースのコピー", "SHXA24", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub003"),
        new(MenuActionType.ProgramCode, "HOSHU_SHXA40", "データベース抜出しコピー", "SHXA40", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub003"),
        new(MenuActionType.ProgramCode, "HOSHU_DBCHECK", "データベースチェック処理", "DBCHECK", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub003"),
        new(MenuActionType.ProgramCode, "HOSHU_SHXA27V", "データベース修復処理", "SHXA27V", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub003"),
        new(MenuActionType.ProgramCode, "HOSHU_SHXA91", "データベース修復処理2", "SHXA91", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub003"),

        /////「オリジナル」
        new(MenuActionType.ProgramCode, "HOSHU_SHX30", "地域版帳票の導入", "SHX30", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub004"),
        new(MenuActionType.ProgramCode, "HOSHU_SHX31", "給与・賞与明細 オリジナル帳票導入", "SHX31", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub004"),
        new(MenuActionType.ProgramCode, "HOSHU_SHCA15", "オリジナル帳票名称変更＆削除", "SHCA15", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub004"),
        new(MenuActionType.ProgramCode, "HOSHU_SHXA26", "DB改訂プログラム実行", "SHXA26", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF" ,"HOSHU","HOSHU_Sub004"),

        /////「その他」
        new(MenuActionType.ProgramCode, "HOSHU_PrinterList", "プリンタ一覧", "PrinterList", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF"  ,"HOSHU","HOSHU_Sub005"),

        /////「事業所登録」
        new(MenuActionType.Page, "GALLENO_NSJ100", "事業所情報", "NSJ100", ""  ,"GALLENO","GALLENO_Sub001"),

        /////「労働保険・取引銀行登録」
        /////労働保険
        new(MenuActionType.Page, "GALLENO_NSM002", "労働保険 事業場", "NSM002", ""  ,"GALLENO","GALLENO_Sub002"),
        /////事業所市区町村
        new(MenuActionType.Page, "GALLENO_NSJ007", "事業所市区町村", "NSJ007", ""  ,"GALLENO","GALLENO_Sub002"),
        /////部門コード
        new(MenuActionType.Page, "GALLENO_NSJ008", "部門コード", "NSJ008", ""  ,"GALLENO","GALLENO_Sub002"),

        /////「事業所区分登録」
        /////取引銀行
        new(MenuActionType.Page, "GALLENO_NSJ006", "取引銀行", "NSJ006", ""  ,"GALLENO","GALLENO_Sub003"),
        /////年間所定労働
        new(MenuActionType.Page, "GALLENO_NSJ002", "年間所定労働", "NSJ002", ""  ,"GALLENO","GALLENO_Sub003"),
        /////体系グループ
        new(MenuActionType.Page, "GALLENO_NSA001", "体系グループ", "NSA001", ""  ,"GALLENO","GALLENO_Sub003"),
        /////職位コード
        new(MenuActionType.Page, "GALLENO_NSJ009", "職位コード", "NSJ009", ""  ,"GALLENO","GALLENO_Sub003"),
        /////資格コード
        new(MenuActionType.Page, "GALLENO_NSJ010", "資格コード", "NSJ010", ""  ,"GALLENO","GALLENO_Sub003"),
        /////住居コード
        new(MenuActionType.Page, "GALLENO_NSJ011", "住居コード", "NSJ011", ""  ,"GALLENO","GALLENO_Sub003"),

        /////「個人台帳管理[学生]」
        /////「個人登録情報」
        new(MenuActionType.Page, "KJN_NSK100", "個人情報登録・検索", "NSK100", ""  ,"KJN","KJN_Sub001"),
        /////「給与賞与支払方法情報」
        new(MenuActionType.Page, "KJN_NSK012", "給与賞与支払方法登録", "NSK012", ""  ,"KJN","KJN_Sub001"),
        /////「個人自由項目情報」
        new(MenuActionType.Page, "KJN_NSK013", "個人自由項目一覧", "NSK013", ""  ,"KJN","KJN_Sub001"),
        /////「個人有給管理」
        new(MenuActionType.Page, "KJN_NSK014", "個人有給管理", "NSK014", ""  ,"KJN","KJN_Sub001"),

        /////「給与管理[学生]」
        /////「給与賃金管理データ」
        new(MenuActionType.Page, "KY_NSA004", "給与データ検索", "NSA004", ""  ,"KY","KY_Sub001"),
        new(MenuActionType.Page, "KY_NSA003", "月例データ入力", "NSA003", ""  ,"KY","KY_Sub001"),

        /////給与控除・支給
        /////体系
        new(MenuActionType.Page, "KY_NSA001", "体系グループ", "NSA001", ""  ,"KY","KY_Sub002"),
        new(MenuActionType.Page, "KY_NSA002", "給与項目設定", "NSA002", ""  ,"KY","KY_Sub002"),
        new(MenuActionType.Page, "KY_NSA005", "給与体系固定値", "NSA005", ""  ,"KY","KY_Sub002"),
        /////個人
        new(MenuActionType.Page, "KY_NSA006", "個人給与固定値", "NSA006", ""  ,"KY","KY_Sub002"),
        /////給与控除
        /////体系
        new(MenuActionType.Page, "KY_NSA009", "不就労控除", "NSA009", ""  ,"KY","KY_Sub002"),
        new(MenuActionType.Page, "KY_NSA010", "精皆勤手当", "NSA010", ""  ,"KY","KY_Sub002"),
        /////支給
        /////体系
        new(MenuActionType.Page, "KY_NSA011", "家族手当", "NSA011", ""  ,"KY","KY_Sub003"),
        new(MenuActionType.Page, "KY_NSJ009", "職位手当", "NSJ009", ""  ,"KY","KY_Sub003"),
        new(MenuActionType.Page, "KY_NSJ010", "資格手当", "NSJ010", ""  ,"KY","KY_Sub003"),
        new(MenuActionType.Page, "KY_NSJ011", "住居手当", "NSJ011", ""  ,"KY","KY_Sub003"),
        /////給与明細
        /////体系
        new(MenuActionType.Page, "KY_NSA012", "給与明細備考", "NSA012", ""  ,"KY","KY_Sub003"),

        /////「共通情報データベース」
        /////「基本項目」
        new(MenuActionType.Page, "CMN_NSC002", "健康保険組合登録", "NSC002", ""  ,"CMN","CMN_Sub001"),
        new(MenuActionType.Page, "CMN_NSC003", "厚生年金基金団体登録", "NSC003", ""  ,"CMN","CMN_Sub001"),
        new(MenuActionType.Page, "CMN_NSC004", "労働保険事務組合登録", "NSC004", ""  ,"CMN","CMN_Sub001"),
    };
}
