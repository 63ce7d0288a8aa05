/*
 * Declares which labour-insurance fields of the office table are shown, driven by three source
 * values: 労保関係成立区分, 労保関係適用区分 and 労保保険料支払区分. Each public predicate passes these values to
 * RouhoVisibility.Resolve through Flags and returns one flag, so every call resolves again and
 * nothing is cached. Table links six named gates to those predicates. Each gate lists the field
 * names it governs and a second list of input fields, all spelled through the F constants. A field
 * can belong to more than one gate, as 事務組合銀行コード does under ShowCommon, IsAdmin and ShowJimuBank.
 */
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.Visibility;

namespace Lanletro.Domain.GALLENO.Fields;

/// <summary>
/// 事業場テーブル要素（労働保険部分）の表示/非表示判定の宣言。
/// 判定は労保関係成立区分・労保関係適用区分・労保保険料支払区分から求めた表示フラグで行う。
/// </summary>
public static class RouhoEntryVisibility
{
    /// <summary>画面識別子。</summary>
    public const string ScreenId = "NSJ100/労働保険";

    /// <summary>成立区分・適用区分・保険料支払区分から表示フラグを求める。</summary>
    private static RouhoVisibility.Flags Flags(RouhoVisibilitySource s)
        => RouhoVisibility.Resolve(s.労保関係成立区分, s.労保関係適用区分, s.労保保険料支払区分);

    /// <summary>画面の共通要素が表示されるかを示す。</summary>
    public static bool ShowCommon(RouhoVisibilitySource s) => Flags(s).ShowCommon;

    // 以下は判定関数（Func）。表示管理の値判定に使う。

    /// <summary>管理者表示の判定関数。</summary>
    public static bool IsAdmin(RouhoVisibilitySource s) => Flags(s).ShowAdmin;

    /// <summary>労災保険セクションの表示判定関数。</summary>
    public static bool ShowRosaiSection(RouhoVisibilitySource s) => Flags(s).ShowRosai;

    /// <summary>雇用保険セクションの表示判定関数。</summary>
    public static bool ShowKoyoSection(RouhoVisibilitySource s) => Flags(s).ShowKoyo;

    /// <summary>労保事務組合銀行行の表示判定関数。</summary>
    public static bool ShowJimuBank(RouhoVisibilitySource s) => Flags(s).ShowJimuBank;

    /// <summary>取引銀行行の表示判定関数。</summary>
    public static bool ShowTorihikiBank(RouhoVisibilitySource s) => Flags(s).ShowTorihikiBank;

    /// <summary>共有テーブル。</summary>
    public static VisibilityTable<RouhoVisibilitySource> Table { get; } =
        new(ScreenId,
            new[]
            {
                new VisibilityGate<RouhoVisibilitySource>(
                    "ShowCommon", ShowCommon,
                    new[]
                    {
                        F.事業場コード, F.労保番号1, F.労保番号2, F.労保番号3, F.労保番号4,
                        F.労保枝番号, F.労保末尾番号, F.労保関係適用区分, F.労保関係計算区分,
                        F.労保関係成立年月日, F.労保関係消滅年月日, F.労保関係消滅理由,
                        F.労保保険料支払区分, F.労保担当者氏名, F.事務組合コード, F.取引銀行コード,
                        F.事務組合銀行コード, F.監督署コード, F.事業概要, F.事業種類コード, F.事業種類細目コード,
                        F.雇保事業所番号1, F.雇保事業所番号2, F.雇保事業所番号3, F.雇保区分, F.安定所コード
                    },
                    new[] { F.労保関係成立区分 }),
                new VisibilityGate<RouhoVisibilitySource>(
                    "IsAdmin", IsAdmin,
                    new[]
                    {
                        F.事務組合コード, F.労保末尾番号, F.労保枝番号, F.労保保険料支払区分,
                        F.取引銀行コード, F.事務組合銀行コード
                    },
                    new[] { F.労保関係成立区分 }),
                new VisibilityGate<RouhoVisibilitySource>(
                    "ShowJimuBank", ShowJimuBank,
                    new[] { F.事務組合銀行コード },
                    new[] { F.労保関係成立区分, F.労保保険料支払区分 }),
                new VisibilityGate<RouhoVisibilitySource>(
                    "ShowTorihikiBank", ShowTorihikiBank,
                    new[] { F.取引銀行コード },
                    new[] { F.労保関係成立区分, F.労保保険料支払区分 }),
                new VisibilityGate<RouhoVisibilitySource>(
                    "ShowRosaiSection", ShowRosaiSection,
                    new[] { F.監督署コード, F.事業概要, F.事業種類コード, F.事業種類細目コード },
                    new[] { F.労保関係成立区分, F.労保関係適用区分 }),
                new VisibilityGate<RouhoVisibilitySource>(
                    "ShowKoyoSection", ShowKoyoSection,
                    new[] { F.雇保事業所番号1, F.雇保事業所番号2, F.雇保事業所番号3, F.雇保区分, F.安定所コード },
                    new[] { F.労保関係成立区分, F.労保関係適用区分 })
            });

    /// <summary>フィールド定数。</summary>
    public static class F
    {
        /// <summary>
        /// Each constant's string equals its identifier, and the string is what Table stores.
        /// Changing a string therefore changes the key that consumers see, while renaming an
        /// identifier alone does not.
        /// </summary>
        public const string 事業場コード = "事業場コード";
        public const string 労保番号1 = "労保番号1";
        public const string 労保番号2 = "労保番号2";
        public const string 労保番号3 = "労保番号3";
        public const string 労保番号4 = "労保番号4";
        public const string 労保枝番号 = "労保枝番号";
        public const string 労保末尾番号 = "労保末尾番号";
        /// <summary>
        /// Appears both among the fields ShowCommon governs and as an input listed for the Rosai
        /// and Koyo gates.
        /// </summary>
        public const string 労保関係適用区分 = "労保関係適用区分";
        public const string 労保関係計算区分 = "労保関係計算区分";
        public const string 労保関係成立年月日 = "労保関係成立年月日";
        public const string 労保関係消滅年月日 = "労保関係消滅年月日";
        public const string 労保関係消滅理由 = "労保関係消滅理由";
        /// <summary>
        /// Governed by ShowCommon and IsAdmin, and also listed as an input of the ShowJimuBank and
        /// ShowTorihikiBank gates.
        /// </summary>
        public const string 労保保険料支払区分 = "労保保険料支払区分";
        public const string 労保担当者氏名 = "労保担当者氏名";
        public const string 事務組合コード = "事務組合コード";
        public const string 取引銀行コード = "取引銀行コード";
        public const string 事務組合銀行コード = "事務組合銀行コード";
        /// <summary>
        /// 監督署コード through 事業種類細目コード make up the Rosai section, which is governed by ShowCommon as
        /// well as ShowRosaiSection.
        /// </summary>
        public const string 監督署コード = "監督署コード";
        public const string 事業概要 = "事業概要";
        public const string 事業種類コード = "事業種類コード";
        public const string 事業種類細目コード = "事業種類細目コード";
        /// <summary>
        /// The three 雇保事業所番号 parts, 雇保区分 and 安定所コード make up the Koyo section, which is governed by
        /// ShowCommon as well as ShowKoyoSection.
        /// </summary>
        public const string 雇保事業所番号1 = "雇保事業所番号1";
        public const string 雇保事業所番号2 = "雇保事業所番号2";
        public const string 雇保事業所番号3 = "雇保事業所番号3";
        public const string 雇保区分 = "雇保区分";
        public const string 安定所コード = "安定所コード";
        /// <summary>
        /// Appears only in the input lists and never among the governed fields, so no gate in Table
        /// hides this field itself. It is the one input that every gate lists.
        /// </summary>
        public const string 労保関係成立区分 = "労保関係成立区分";
    }
}
