/*
 * Holds the common fields and rate history cards being edited, and detects unsaved edits by
 * comparing them with a copy taken at load. KenpoUnionEditWork pairs the live KenpoUnionMasterEdit
 * with a KenpoUnionRateEdit buffer. KenpoUnionEditSnapshot.Take stores a clone of the master and,
 * for each card with an assigned SEQ, a signature string and a clone. HasChanges, RatesDirty,
 * IsCardDirty and IsStartDirty then test live values against that copy. Cards whose SEQ is unset
 * are treated as new, so they always count as changed. The rate buffer keeps active cards sorted
 * newest start date first, and keeps deleted cards in a separate list so they can be restored or
 * reported by SEQ.
 */
using Lanletro.Shared;
using Lanletro.Shared.Domain;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Services.KenpoUnion;

/// <summary>読込時点の共通項目と料率カードを控え、未保存の変更を判定する。</summary>
public sealed class KenpoUnionEditSnapshot
{
    /// <summary>
    /// Clone of the master passed to Take. ChangedFields compares the live master's fields with it.
    /// </summary>
    private readonly KenpoUnionMasterEdit _baseline;
    /// <summary>
    /// Signature from CardSig for each card that had an assigned SEQ at Take time. Its key set is
    /// also the set of SEQs RatesDirty expects to find.
    /// </summary>
    private readonly Dictionary<int, string> _cardSigBySeq;
    /// <summary>
    /// Clones of the same cards as _cardSigBySeq, kept so BaselineCard can return the original
    /// values of a card.
    /// </summary>
    private readonly Dictionary<int, SyahoRateViewDto> _baselineCardBySeq;

    private KenpoUnionEditSnapshot(KenpoUnionMasterEdit baseline, Dictionary<int, string> cardSigBySeq,
        Dictionary<int, SyahoRateViewDto> baselineCardBySeq)
    {
        _baseline = baseline;
        _cardSigBySeq = cardSigBySeq;
        _baselineCardBySeq = baselineCardBySeq;
    }

    /// <summary>現在の共通項目と採番済みカードを控える。</summary>
    public static KenpoUnionEditSnapshot Take(KenpoUnionMasterEdit master, IEnumerable<SyahoRateViewDto> cards)
    {
        var sigs = new Dictionary<int, string>();
        var baselineCards = new Dictionary<int, SyahoRateViewDto>();
        foreach (var card in cards)
        {
            // Unnumbered cards are left out of the snapshot, so RatesDirty and IsCardDirty always
            // see them as changes. If two cards share a SEQ, the later one overwrites the earlier.
            if (card.健保組合料率SEQ.IsUnset()) continue;
            var seq = card.健保組合料率SEQ.Value;
            sigs[seq] = CardSig(card);
            baselineCards[seq] = card.Clone();
        }
        return new KenpoUnionEditSnapshot(master.Clone(), sigs, baselineCards);
    }

    /// <summary>共通項目または料率カードに変更があるか。</summary>
    public bool HasChanges(KenpoUnionMasterEdit master, IEnumerable<SyahoRateViewDto> cards)
        => ChangedFields(master).Count > 0 || RatesDirty(cards);

    /// <summary>変更された共通項目の列名一覧。</summary>
    public List<string> ChangedFields(KenpoUnionMasterEdit master)
    {
        var changed = new List<string>();
        // Because Eq is used, a null value and "" on the two sides count as equal.
        void Check(string col, string before, string after)
        {
            if (!Eq(before, after)) changed.Add(col);
        }
        Check("健保組合コード", (string)_baseline.健保組合コード, (string)master.健保組合コード);
        Check("健保組合名称", _baseline.健保組合名称, master.健保組合名称);
        Check("保険者番号", _baseline.保険者番号, master.保険者番号);
        Check("都道府県コード", _baseline.都道府県コード, master.都道府県コード);
        Check("郵便番号", _baseline.郵便番号, master.郵便番号);
        Check("住所1", _baseline.住所1, master.住所1);
        Check("住所2", _baseline.住所2, master.住所2);
        Check("電話番号", _baseline.電話番号, master.電話番号);
        Check("FAX番号", _baseline.FAX番号, master.FAX番号);
        Check("健組介護保険料調整方法", _baseline.健組介護保険料調整方法, master.健組介護保険料調整方法);
        Check("健組調整保険料調整方法", _baseline.健組調整保険料調整方法, master.健組調整保険料調整方法);
        Check("メモ", _baseline.メモ, master.メモ);
        // The six form-name fields are reported under the column names 健組固有項目01 to 06, the same
        // names the import DTO uses for these values.
        Check("健組固有項目01", _baseline.資格取得届名称, master.資格取得届名称);
        Check("健組固有項目02", _baseline.資格喪失届名称, master.資格喪失届名称);
        Check("健組固有項目03", _baseline.算定基礎届名称, master.算定基礎届名称);
        Check("健組固有項目04", _baseline.月額変更届名称, master.月額変更届名称);
        Check("健組固有項目05", _baseline.賞与支払届名称, master.賞与支払届名称);
        Check("健組固有項目06", _baseline.被扶養者異動届名称, master.被扶養者異動届名称);
        return changed;
    }

    /// <summary>料率カードに追加・削除・変更があるか。</summary>
    public bool RatesDirty(IEnumerable<SyahoRateViewDto> cards)
    {
        // The input is enumerated up to three times, so it is materialised once.
        var list = cards.ToList();
        // Any card without a SEQ is an addition, so the check stops here.
        if (list.Any(c => c.健保組合料率SEQ.IsUnset())) return true;
        var seqs = new HashSet<int>(list.Select(c => c.健保組合料率SEQ.Value));
        // A differing SEQ set means a numbered card was added or removed. For example, a snapshot
        // of {1,2,3} against current cards {1,3} returns true. Duplicate SEQs in the current list
        // collapse in the set.
        if (!seqs.SetEquals(_cardSigBySeq.Keys)) return true;
        // With the same SEQ set, the only change left to detect is an edited card.
        return list.Any(IsCardDirty);
    }

    /// <summary>カードが新規または控えと異なるか。</summary>
    public bool IsCardDirty(SyahoRateViewDto card)
    {
        if (card.健保組合料率SEQ.IsUnset()) return true;
        // A SEQ the snapshot never saw counts as changed.
        if (!_cardSigBySeq.TryGetValue(card.健保組合料率SEQ.Value, out var sig)) return true;
        return sig != CardSig(card);
    }

    /// <summary>控えたカード（新規や未知の SEQ は null）。</summary>
    public SyahoRateViewDto? BaselineCard(KenpoUnionRateSeq seq)
    {
        if (seq.IsUnset() || !_baselineCardBySeq.TryGetValue(seq.Value, out var card)) return null;
        return card;
    }

    /// <summary>適用開始日が控えと異なるか（控えが無ければ変更扱い）。</summary>
    public bool IsStartDirty(SyahoRateViewDto card)
    {
        // BaselineCard returns null for unset or unknown SEQs, so such cards always count as
        // having a changed start date.
        var baseline = BaselineCard(card.健保組合料率SEQ);
        if (baseline == null) return true;
        return baseline.適用開始日 != card.適用開始日;
    }

    /// <summary>
    /// Ordinal comparison checks exact characters, so "abc" and "ABC" differ. Null is treated as
    /// "".
    /// </summary>
    private static bool Eq(string a, string b) => string.Equals(a ?? "", b ?? "", StringComparison.Ordinal);

    /// <summary>
    /// Joins the start date and the 従業員 and 事業主 Sig values with "|". For example, "S", "A" and "B"
    /// give "S|A|B".
    /// </summary>
    private static string CardSig(SyahoRateViewDto card)
        => string.Join("|", new[] { card.適用開始日, card.従業員.Sig(), card.事業主.Sig() });
}

/// <summary>入力作業集約。共通項目と料率カード配列を保持する。</summary>
public sealed class KenpoUnionEditWork : IAggregateRoot
{
    /// <summary>現在の共通項目。</summary>
    public KenpoUnionMasterEdit Master { get; set; } = new();

    /// <summary>料率履歴（新規・編集中・削除済みカードを保持）。</summary>
    public KenpoUnionRateEdit Rates { get; } = new();

    /// <summary>取得結果で共通項目を作り直す（画面側から呼ぶ）。</summary>
    public void LoadMaster(KenpoUnionDto d) => Master = KenpoUnionMasterEdit.FromDto(d);
}

/// <summary>共通項目の編集バッファ。</summary>
public sealed class KenpoUnionMasterEdit
{
    // 識別子は最初から VO で持つ。
    public KenpoUnionCode 健保組合コード { get; set; } = KenpoUnionCode.FromRaw("");
    public string 健保組合名称 { get; set; } = "";
    public string 保険者番号 { get; set; } = "";
    public string 都道府県コード { get; set; } = "";
    public string 郵便番号 { get; set; } = "";
    public string 住所1 { get; set; } = "";
    public string 住所2 { get; set; } = "";
    public string 電話番号 { get; set; } = "";
    public string FAX番号 { get; set; } = "";
    public string 健組介護保険料調整方法 { get; set; } = "";
    public string 健組調整保険料調整方法 { get; set; } = "";
    public string メモ { get; set; } = "";
    public string 資格取得届名称 { get; set; } = "";
    public string 資格喪失届名称 { get; set; } = "";
    public string 算定基礎届名称 { get; set; } = "";
    public string 月額変更届名称 { get; set; } = "";
    public string 賞与支払届名称 { get; set; } = "";
    public string 被扶養者異動届名称 { get; set; } = "";

    /// <summary>
    /// Null DTO fields become "", so the buffer's string properties start out non-null.
    /// </summary>
    public static KenpoUnionMasterEdit FromDto(KenpoUnionDto d) => new()
    {
        健保組合コード = Lanletro.Shared.ValueObjects.KenpoUnionCode.FromRaw(d.健保組合コード ?? ""),
        健保組合名称 = d.健保組合名称 ?? "", 保険者番号 = d.保険者番号 ?? "",
        都道府県コード = d.都道府県コード ?? "", 郵便番号 = d.郵便番号 ?? "", 住所1 = d.住所1 ?? "", 住所2 = d.住所2 ?? "",
        電話番号 = d.電話番号 ?? "", FAX番号 = d.FAX番号 ?? "",
        健組介護保険料調整方法 = d.健組介護保険料調整方法 ?? "", 健組調整保険料調整方法 = d.健組調整保険料調整方法 ?? "", メモ = d.メモ ?? "",
        資格取得届名称 = d.資格取得届名称 ?? "", 資格喪失届名称 = d.資格喪失届名称 ?? "",
        算定基礎届名称 = d.算定基礎届名称 ?? "", 月額変更届名称 = d.月額変更届名称 ?? "",
        賞与支払届名称 = d.賞与支払届名称 ?? "", 被扶養者異動届名称 = d.被扶養者異動届名称 ?? "",
    };

    /// <summary>API DTO への転写（VO を文字列に戻す）。</summary>
    public KenpoUnionDto ToDto() => new()
    {
        健保組合コード = (string)健保組合コード, 健保組合名称 = 健保組合名称, 保険者番号 = 保険者番号,
        都道府県コード = 都道府県コード, 郵便番号 = 郵便番号, 住所1 = 住所1, 住所2 = 住所2,
        電話番号 = 電話番号, FAX番号 = FAX番号,
        健組介護保険料調整方法 = 健組介護保険料調整方法, 健組調整保険料調整方法 = 健組調整保険料調整方法, メモ = メモ,
        資格取得届名称 = 資格取得届名称, 資格喪失届名称 = 資格喪失届名称, 算定基礎届名称 = 算定基礎届名称,
        月額変更届名称 = 月額変更届名称, 賞与支払届名称 = 賞与支払届名称, 被扶養者異動届名称 = 被扶養者異動届名称,
    };

    /// <summary>
    /// Shallow copy. Setting a property on either instance afterwards leaves the other unchanged.
    /// </summary>
    public KenpoUnionMasterEdit Clone() => (KenpoUnionMasterEdit)MemberwiseClone();
}

/// <summary>料率カードの編集バッファ。有効なカードと削除済みカードを分けて保持する。</summary>
public sealed class KenpoUnionRateEdit
{
    /// <summary>
    /// Active cards, kept sorted by 適用開始日, newest first.
    /// </summary>
    private readonly List<SyahoRateViewDto> _cards = new();
    /// <summary>
    /// Cards removed by MarkDeleted, kept until AddOrReplace, Restore, ClearDeleted or Seed removes
    /// them.
    /// </summary>
    private readonly List<SyahoRateViewDto> _deleted = new();

    /// <summary>取得結果を開始日の新しい順で投入する。</summary>
    public void Seed(IEnumerable<SyahoRateViewDto> cards)
    {
        // Both lists are cleared, so deleted cards from an earlier load do not carry over.
        _cards.Clear(); _deleted.Clear();
        _cards.AddRange(cards.Select(c => c.Clone()));
        SortCards();
    }

    /// <summary>適用開始日のみ全件取得（表示用。明細は取らない）。</summary>
    public IEnumerable<string> Starts() => _cards.Select(c => c.適用開始日);

    /// <summary>同一カード判定。新規カードは SEQ 未採番＋開始日で、既存は SEQ で識別する。</summary>
    public static bool IsSameCard(SyahoRateViewDto candidate, KenpoUnionRateSeq editingSeq, string editingStart)
        => editingSeq.IsUnset()
            ? candidate.健保組合料率SEQ.IsUnset() && candidate.適用開始日 == editingStart
            : candidate.健保組合料率SEQ == editingSeq;

    /// <summary>開始日が他カードと重複するか（編集中のカードは除外）。</summary>
    public bool HasDuplicateStart(string start, KenpoUnionRateSeq editingSeq, string editingStart)
        => SyahoRateHistory.ValidateDuplicatePeriod(_cards, start,
            c => IsSameCard(c, editingSeq, editingStart)) != null;

    /// <summary>いずれかの行に確定後不備があるか。</summary>
    public bool HasAnyCardError => _cards.Any(KenpoUnionValidation.HasCardError);

    /// <summary>カードを追加する。同一カードが既にあれば置き換える。どちらも開始日の新しい順を保つ。</summary>
    public void AddOrReplace(SyahoRateViewDto card, KenpoUnionRateSeq editingSeq, string editingStart)
    {
        // A new card is matched by its unset SEQ plus editingStart. If editingStart differs from
        // the date stored on the card, no match is found and the card is appended instead of
        // replaced.
        var i = _cards.FindIndex(c => IsSameCard(c, editingSeq, editingStart));
        if (i >= 0) _cards[i] = card;
        else _cards.Add(card);
        // 再追加＝削除取消しでもあるため、同カードの削除済み表示は外す
        _deleted.RemoveAll(c => IsSameCard(c, editingSeq, editingStart));
        SortCards();
    }

    /// <summary>該当カードを削除済みへ移す。見つからなければ false。</summary>
    public bool MarkDeleted(KenpoUnionRateSeq editingSeq, string editingStart)
    {
        // Returns false and changes nothing when no card matches.
        var i = _cards.FindIndex(c => IsSameCard(c, editingSeq, editingStart));
        if (i < 0) return false;
        var card = _cards[i];
        _cards.RemoveAt(i);
        _deleted.Add(card);
        SortDeleted();
        return true;
    }

    /// <summary>削除済みカードを一覧へ戻して行を再評価できるようにする。</summary>
    public void Restore(SyahoRateViewDto card)
    {
        // Removes the entry matching the card's own SEQ and start date. The card is then appended
        // without checking _cards for an existing match.
        _deleted.RemoveAll(c => IsSameCard(c, card.健保組合料率SEQ, card.適用開始日));
        _cards.Add(card);
        SortCards();
    }

    /// <summary>削除済みカードをすべて消す。</summary>
    public void ClearDeleted() => _deleted.Clear();

    /// <summary>削除済みカードのうち採番済みのものの SEQ。</summary>
    public IEnumerable<int> DeletedSeqs()
        => _deleted.Where(c => !c.健保組合料率SEQ.IsUnset()).Select(c => c.健保組合料率SEQ.Value);

    /// <summary>一覧表示用（削除済みを末尾に表でまとめる）。</summary>
    public IEnumerable<(SyahoRateViewDto Card, bool IsDeleted)> DisplayRows()
        => _cards.Select(c => (c, false)).Concat(_deleted.Select(c => (c, true)));

    public IReadOnlyList<SyahoRateViewDto> Cards => _cards;
    public IReadOnlyList<SyahoRateViewDto> Deleted => _deleted;

    private void SortCards()
    {
        // OrderByDescending is stable, so cards with equal start dates keep their earlier relative
        // order. It uses the default string comparer.
        var sorted = _cards.OrderByDescending(c => c.適用開始日).ToList();
        _cards.Clear();
        _cards.AddRange(sorted);
    }

    /// <summary>
    /// Sorts by ordinal comparison, newest first. List.Sort is not stable, so cards with equal
    /// dates may swap places.
    /// </summary>
    private void SortDeleted()
        => _deleted.Sort((a, b) => string.CompareOrdinal(b.適用開始日, a.適用開始日));
}
