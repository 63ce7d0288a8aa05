namespace Lanletro.Domain.GALLENO.Messages
{
    /// <summary>Lanletro.Domain.GALLENO 画面の固有ラベル集約。親子タブ間で揃えて表示するラベルの
    /// 一元化 (フォーム上の入力ラベルと再利用パネルの見出しを揃える)。</summary>
    public static class GallenoLabels
    {
        /// <summary>市区町村コード (マスタID・表示併用ラベル)。</summary>
        public const string LocalGovOrgCode = "市区町村コード";

        /// <summary>市区町村名。</summary>
        public const string LocalGovOrgName = "市区町村名";

        /// <summary>市区町村 (一覧列ヘッダ等。コードと名称が併記されるため単数形)。</summary>
        public const string LocalGovOrg = "市区町村";

        /// <summary>徴収義務者番号。</summary>
        public const string CollectionAgentNo = "徴収義務者番号";

        // ── 月末入力欄の共通ヒント文言 ──────────────
        /// <summary>日付入力欄 末日ドロップダウンの先頭ヘルパー。</summary>
        public const string MonthEndInputHint = "「-」を入力すると「月末」に絞り込まれます (Enter で確定)";

        /// <summary>231(D) 事業所詳細タブの document.title 文言。</summary>
        public const string OfficeDetailPage = "事業所詳細";

        /// <summary>232(F) 取引銀行詳細タブの document.title 文言。</summary>
        public const string TransBankDetailPage = "取引銀行詳細";

        /// <summary>230(C) 事業所市区町村詳細タブの document.title 文言。</summary>
        public const string LocalGovOrgDetailPage = "事業所市区町村詳細";

        /// <summary>236(E) 年間所定労働詳細タブの document.title 文言。</summary>
        public const string SyoteiDetailPage = "年間所定労働詳細";

        /// <summary>234(E) 労働保険事業場詳細タブの document.title 文言。</summary>
        public const string LocationDetailPage = "労働保険事業場詳細";

        /// <summary>241 手動登録 1 件モーダル HEADER 文言。</summary>
        public const string LaborInsuranceModal = "労働保険登録";

        // ── 丸めの方針共通文言 ─────────────────
        /// <summary>丸め方式の共通ヘルパーテキスト。</summary>
        public const string RoundFollowLawNote = "(50銭以下切り捨て / 50銭超切り上げ)";

        /// <summary>消滅した労働保険が非表示であることを知らせるトースト文言。</summary>
        public const string RouhoExtinctHiddenNotice = "消滅により表示されていない労働保険があります。";
    }
}
