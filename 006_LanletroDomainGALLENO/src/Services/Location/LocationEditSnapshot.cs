/*
 * Keeps a copy of a LocationEditWork taken at edit start and compares a live instance against it
 * to report which fields changed. Take stores a clone, so later property assignments on the live
 * object leave the base as it was. ChangedFields returns the Japanese field names that differ, and
 * HasChanges is true when that list is non-empty.
 */
namespace Lanletro.Domain.GALLENO.Services.Location;

/// <summary>
/// 編集開始時（ベース）のスナップショットを保持し、dirty 判定・変更フィールド特定を行う。
/// </summary>
public sealed class LocationEditSnapshot
{
    private readonly LocationEditWork _base;

    /// <summary>
    /// Private so that only Take creates snapshots, which keeps the base a clone and never the
    /// caller's live object.
    /// </summary>
    private LocationEditSnapshot(LocationEditWork baseWork) { _base = baseWork; }

    public static LocationEditSnapshot Take(LocationEditWork work) => new(work.Clone());

    /// <summary>変更のあったフィールド名を返す。</summary>
    public List<string> ChangedFields(LocationEditWork work)
    {
        var changed = new List<string>();
        // String != is an ordinal, case-sensitive value comparison, so "A" vs "A " counts as a
        // change unless both sides were trimmed first.
        void Cmp(string field, string cur, string bas) { if (cur != bas) changed.Add(field); }

        // A null code Value is treated as "", so null and empty compare equal; 事業場SEQ is never
        // compared and cannot make the work dirty.
        Cmp("事業場コード",   work.事業場コード.Value ?? "", _base.事業場コード.Value ?? "");
        Cmp("事業場名称",     work.事業場名称,               _base.事業場名称);
        Cmp("事業場カナ名",   work.事業場カナ名,             _base.事業場カナ名);
        Cmp("郵便番号",       work.郵便番号,                 _base.郵便番号);
        Cmp("都道府県コード", work.都道府県コード,           _base.都道府県コード);
        Cmp("住所1",          work.住所1,                    _base.住所1);
        Cmp("住所2",          work.住所2,                    _base.住所2);
        Cmp("住所3",          work.住所3,                    _base.住所3);
        Cmp("住所カナ1",      work.住所カナ1,                _base.住所カナ1);
        Cmp("住所カナ2",      work.住所カナ2,                _base.住所カナ2);
        Cmp("住所カナ3",      work.住所カナ3,                _base.住所カナ3);
        Cmp("電話番号",       work.電話番号,                 _base.電話番号);
        Cmp("FAX番号",        work.FAX番号,                  _base.FAX番号);
        Cmp("代表者氏名",     work.代表者氏名,               _base.代表者氏名);
        Cmp("代表者カナ氏名", work.代表者カナ氏名,           _base.代表者カナ氏名);
        Cmp("代表者職名",     work.代表者職名,               _base.代表者職名);
        return changed;
    }

    /// <summary>
    /// Builds the whole list just to test emptiness; the list order follows the Cmp calls above.
    /// </summary>
    public bool HasChanges(LocationEditWork work) => ChangedFields(work).Count > 0;
}
