/*
 * Holds a baseline of the master row and the saved rate cards, taken when the screen is shown, and
 * reports how the current screen state differs from it. Take clones the master and every card that
 * has a SEQ, storing for each SEQ a pipe-joined signature string and a cloned card. HasChanges
 * combines ChangedFields, which compares the listed master fields as ordinal strings with null
 * treated as empty, with RatesDirty, which looks for unsaved cards, a changed set of SEQs, or a
 * card whose signature no longer matches. IsBaselineSeq and BaselineCardBySeq let callers look up
 * the pre-edit card and treat SEQ 0 as absent.
 */
using System.Collections.Generic;
using System.Linq;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Services.KikinOrg
{
    /// <summary>
    /// 表示時点の基金団体マスタ編集内容を保持し、現在状態との差分を判定する。
    /// </summary>
    public sealed class KikinOrgEditSnapshot
    {
        /// <summary>
        /// Clone of the master row at Take time; ChangedFields compares the current row against it.
        /// </summary>
        private readonly KikinOrgMasterEdit _baseline;

        /// <summary>
        /// Signature string per saved SEQ; IsCardDirty and RatesDirty compare against these, not
        /// against the card objects.
        /// </summary>
        private readonly Dictionary<int, string> _cardSigBySeq;

        /// <summary>
        /// Cloned cards per SEQ, used only to return the pre-edit contents for display.
        /// </summary>
        private readonly Dictionary<int, KikinOrgRateDto> _baselineCardBySeq;

        private KikinOrgEditSnapshot(
            KikinOrgMasterEdit baseline,
            Dictionary<int, string> cardSigBySeq,
            Dictionary<int, KikinOrgRateDto> baselineCardBySeq)
        {
            _baseline = baseline;
            _cardSigBySeq = cardSigBySeq;
            _baselineCardBySeq = baselineCardBySeq;
        }

        public static KikinOrgEditSnapshot Take(KikinOrgMasterEdit master, IEnumerable<KikinOrgRateDto> cards)
        {
            var sigMap = new Dictionary<int, string>();
            var cardMap = new Dictionary<int, KikinOrgRateDto>();
            foreach (var c in cards)
            {
                // Cards without a SEQ are unsaved and are left out of the baseline, so RatesDirty
                // and IsCardDirty later report them as dirty.
                if (!c.基金団体料率SEQ.IsUnset())
                {
                    int seq = c.基金団体料率SEQ.Value;
                    // If two cards share a SEQ, the later one overwrites the earlier one in both
                    // maps.
                    sigMap[seq] = CardSig(c);
                    cardMap[seq] = c.Clone(); // 後続画面状態の変更が基準へ漏れないよう複製
                }
            }
            return new KikinOrgEditSnapshot(master.Clone(), sigMap, cardMap);
        }

        /// <summary>何らかの変更があるか（マスタ／保守済み料率カード）。</summary>
        public bool HasChanges(KikinOrgMasterEdit master, IEnumerable<KikinOrgRateDto> cards)
            => ChangedFields(master).Count > 0 || RatesDirty(cards);

        /// <summary>変更のあったマスタ項目名（差分表示用）。</summary>
        public List<string> ChangedFields(KikinOrgMasterEdit master)
        {
            var changed = new List<string>();
            // The code value object is compared through its string conversion, in the same way as
            // the other fields.
            Check("基金団体コード", (string)_baseline.基金団体コード, (string)master.基金団体コード);
            Check("基金団体名称", _baseline.基金団体名称, master.基金団体名称);
            Check("基金番号", _baseline.基金番号, master.基金番号);
            Check("都道府県コード", _baseline.都道府県コード, master.都道府県コード);
            Check("郵便番号", _baseline.郵便番号, master.郵便番号);
            Check("住所1", _baseline.住所1, master.住所1);
            Check("住所2", _baseline.住所2, master.住所2);
            Check("住所3", _baseline.住所3, master.住所3);
            Check("電話番号", _baseline.電話番号, master.電話番号);
            Check("FAX番号", _baseline.FAX番号, master.FAX番号);
            Check("共済区分", _baseline.共済区分, master.共済区分);
            return changed;

            // Adds the column name when the values differ, so the returned list keeps the order of
            // the Check calls above.
            void Check(string col, string? a, string? b)
            {
                if (!Eq(a, b)) changed.Add(col);
            }
        }

        /// <summary>保守対象の料率カード集合（追加・変更・削除済み含む）がスナップショットと異なるか。</summary>
        public bool RatesDirty(IEnumerable<KikinOrgRateDto> cards)
        {
            var list = cards.ToList();
            // An unsaved card makes the set dirty at once; this check also has to run before the
            // next line reads Value on every SEQ.
            if (list.Any(c => c.基金団体料率SEQ.IsUnset())) return true; // 新規カードが残っている
            var seqs = new HashSet<int>(list.Select(c => c.基金団体料率SEQ.Value));
            // SetEquals ignores order and duplicates; for example, baseline {1, 2} against current
            // {1, 2, 3} or {1} returns true.
            if (!seqs.SetEquals(_cardSigBySeq.Keys)) return true; // 追加／物理削除
            return list.Any(IsCardDirty); // 変更（論理削除状態の差分を含む）
        }

        /// <summary>
        /// Null and empty compare as equal; the comparison is ordinal, so any difference in case or
        /// width counts as a change.
        /// </summary>
        private static bool Eq(string? a, string? b) =>
            string.Equals(a ?? "", b ?? "", System.StringComparison.Ordinal);

        /// <summary>保守済みカード1件がスナップショットから変更されているか（適用開始日・削除状態を含む）。</summary>
        public bool IsCardDirty(KikinOrgRateDto card)
        {
            if (card.基金団体料率SEQ.IsUnset()) return true; // 新規（未保存）は常にダーティ
            if (!_cardSigBySeq.TryGetValue(card.基金団体料率SEQ.Value, out var sig)) return true; // 基準に無い＝追加
            // Only the fields that CardSig joins are compared, so a change in any other card
            // property is not detected here.
            return sig != CardSig(card);
        }

        /// <summary>このSEQがスナップショットに存在するか（論理削除カードの区別用。SEQが0なら空削除扱い）。</summary>
        public bool IsBaselineSeq(int seq) => seq != 0 && _baselineCardBySeq.ContainsKey(seq);

        /// <summary>基準時点の料率カード複製（変更前内容の表示用）。</summary>
        public KikinOrgRateDto? BaselineCardBySeq(int seq)
            => (seq != 0 && _baselineCardBySeq.TryGetValue(seq, out var c)) ? c : null;

        /// <summary>
        /// string.Join renders each value with ToString and writes null as an empty segment, so a
        /// null field and an empty field produce the same signature.
        /// </summary>
        private static string CardSig(KikinOrgRateDto c) => string.Join("|", new object?[]
        {
            c.適用開始日, c.六五歳以上設定区分, c.賞与設定区分, c.厚年保険料率, c.厚年基金_免除_料率,
            c.厚年基金_料率, c.厚年基金_掛金率, c.厚年基金_個人男_料率, c.厚年基金_個人男_掛金率,
            c.厚年基金_個人女_料率, c.厚年基金_個人女_掛金率, c.厚年基金_高齢者_掛金率_事業主,
            c.厚年基金_高齢者_掛金率_個人, c.厚年基金_賞与_料率_事業主, c.厚年基金_賞与_料率_個人,
            c.厚年基金_賞与_掛金率_事業主, c.厚年基金_賞与_掛金率_個人, c.厚年基金_賞与_高齢者_事業主,
            c.厚年基金_賞与_高齢者_個人
        });
    }
}
