/*
 * Keeps active rate cards and deleted cards in two lists, each sorted by start date in descending
 * order. Seed clones the incoming cards and clears deletions. AddOrReplace, MarkDeleted and
 * Restore move cards between the lists, and IsSameCard finds the target: by SEQ for saved cards,
 * or by start date among unsaved ones. DeletedSeqs returns only the SEQs of saved cards, so a
 * deleted unsaved card simply disappears. DisplayRows lists active cards first, then deleted ones
 * with a flag.
 */
using System.Collections.Generic;
using System.Linq;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Services.KikinOrg
{
    /// <summary>料率カード集合の編集。削除は削除済み行として保持し、保存後に整理する。</summary>
    public sealed class KikinOrgRateEdit
    {
        /// <summary>
        /// Active cards, re-sorted after every change through SortCards.
        /// </summary>
        private readonly List<KikinOrgRateDto> _cards = new List<KikinOrgRateDto>();
        /// <summary>
        /// Cards the user has deleted; they stay here until ClearDeleted or Seed runs.
        /// </summary>
        private readonly List<KikinOrgRateDto> _deleted = new List<KikinOrgRateDto>();

        public IReadOnlyList<KikinOrgRateDto> Cards => _cards;
        public IReadOnlyList<KikinOrgRateDto> Deleted => _deleted;

        /// <summary>読込直後・保存後の再取得後に設定（適用開始日の降順）。</summary>
        public void Seed(IEnumerable<KikinOrgRateDto> cards)
        {
            _cards.Clear();
            _deleted.Clear();
            // Cloning keeps later edits from changing the caller's objects.
            _cards.AddRange(cards.Select(c => c.Clone()));
            SortCards();
        }

        /// <summary>対象カードか（新規は開始日で、既存はSEQで行を特定する）。</summary>
        public static bool IsSameCard(KikinOrgRateDto candidate, KikinOrgRateSeq editingSeq, string editingStart)
        {
            // With no SEQ, the target is the unsaved card with the same start; for example, an
            // unset SEQ and start S match only an unsaved card whose start is S.
            if (editingSeq.IsUnset())
                return candidate.基金団体料率SEQ.IsUnset() && candidate.適用開始日 == editingStart;
            return candidate.基金団体料率SEQ == editingSeq;
        }

        /// <summary>指定開始日が対象カード以外の稼働カードと重複するか。</summary>
        public bool HasDuplicateStart(string start, KikinOrgRateSeq editingSeq, string editingStart)
            => _cards.Any(c => c.適用開始日 == start && !IsSameCard(c, editingSeq, editingStart));

        public void AddOrReplace(KikinOrgRateDto card, KikinOrgRateSeq editingSeq, string editingStart)
        {
            // Only the first matching card is replaced; if none matches, the card is added as new.
            int i = _cards.FindIndex(c => IsSameCard(c, editingSeq, editingStart));
            if (i >= 0)
                _cards[i] = card;
            else
                _cards.Add(card);
            // Re-saving a card that was deleted takes it out of the deleted list, so it is not
            // also logically deleted on save.
            _deleted.RemoveAll(c => IsSameCard(c, editingSeq, editingStart)); // 削除状態は持ち込まない
            SortCards();
        }

        /// <summary>対象カードを削除済み行へ移す（戻すまで保存時に論理削除する）。</summary>
        public bool MarkDeleted(KikinOrgRateSeq editingSeq, string editingStart)
        {
            int i = _cards.FindIndex(c => IsSameCard(c, editingSeq, editingStart));
            if (i < 0) return false;
            var card = _cards[i];
            _cards.RemoveAt(i);
            _deleted.Add(card);
            SortDeleted();
            return true;
        }

        /// <summary>
        /// Removes the matching deleted entry and appends the card to the active list, without
        /// checking whether an equal card is already active.
        /// </summary>
        public void Restore(KikinOrgRateDto card)
        {
            _deleted.RemoveAll(c => IsSameCard(c, card.基金団体料率SEQ, card.適用開始日));
            _cards.Add(card);
            SortCards();
        }

        public void ClearDeleted() => _deleted.Clear();

        /// <summary>論理削除対象のSEQ（未保存の新規カードは含めない）。</summary>
        public IEnumerable<int> DeletedSeqs() =>
            _deleted.Where(c => !c.基金団体料率SEQ.IsUnset()).Select(c => c.基金団体料率SEQ.Value);

        public IEnumerable<(KikinOrgRateDto Card, bool IsDeleted)> DisplayRows() =>
            _cards.Select(c => (c, false)).Concat(_deleted.Select(c => (c, true)));

        private void SortCards()
        {
            // The LINQ sort is stable, so cards with equal starts keep their relative order;
            // refilling the same list keeps the Cards reference valid.
            var sorted = _cards.OrderByDescending(c => c.適用開始日).ToList();
            _cards.Clear();
            _cards.AddRange(sorted);
        }

        /// <summary>
        /// Swapping the arguments makes the ordinal comparison descending.
        /// </summary>
        private void SortDeleted() => _deleted.Sort((a, b) => string.CompareOrdinal(b.適用開始日, a.適用開始日));
    }
}
