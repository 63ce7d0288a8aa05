/*
 * Wraps an InMemoryOfficeService and adds two fixed scenario offices, 9001 and 9002, so an
 * end-to-end test can exercise a failed detail load followed by a successful retry. GetListAsync
 * appends both offices to the inner list. GetDetailAsync counts calls per scenario SEQ in a
 * dictionary, which is the only mutable state: the first call throws, and later calls return a
 * preview detail built from the same DTO. ResetScenario sets the counters back to zero so the
 * failure can be replayed. Every other member forwards to the inner service without change.
 */
using Lanletro.Domain.GALLENO.Services.Location;
using Lanletro.Shared.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>
/// E2E テスト用の IOfficeService 実装。
/// 一覧に 2 件のシナリオ用事業所を追加し、それぞれの事業所詳細の初回取得を意図的に失敗させる
/// （再取得で回復することを確認するため）。それ以外の操作は内側の <see cref="InMemoryOfficeService"/> に委譲する。
/// </summary>
public sealed class E2EOfficeService : IOfficeService
{
    /// <summary>1 件目のシナリオ用事業所SEQ。</summary>
    public const int ScenarioOfficeSeq = 9001;

    /// <summary>事業所SEQ 9001 の事業所名称。</summary>
    public const string ScenarioOfficeName = "E2Eロード失敗テスト事業所";

    /// <summary>事業所SEQ 9001 の事業所コード。</summary>
    public const string ScenarioOfficeCode = "E2E001";

    /// <summary>2 件目のシナリオ用事業所SEQ。</summary>
    public const int ScenarioOfficeSeq2 = 9002;

    /// <summary>事業所SEQ 9002 の事業所名称。</summary>
    public const string ScenarioOfficeName2 = "E2Eロード失敗テスト事業所2";

    /// <summary>事業所SEQ 9002 の事業所コード。</summary>
    public const string ScenarioOfficeCode2 = "E2E002";

    private readonly InMemoryOfficeService _inner;

    /// <summary>
    /// Holds one attempt counter per scenario SEQ. Its key set also decides which SEQs
    /// GetDetailAsync handles itself. The counts are shared by every caller of this instance, so
    /// after one caller hits the failure, the next request for that SEQ succeeds.
    /// </summary>
    private readonly Dictionary<int, int> _scenarioDetailAttempts = new()
    {
        [ScenarioOfficeSeq] = 0,
        [ScenarioOfficeSeq2] = 0,
    };

    public E2EOfficeService(InMemoryOfficeService inner)
    {
        _inner = inner;
    }

    /// <summary>
    /// Every field except SEQ, code and name is a fixed literal, so the two scenario offices differ
    /// only in those three values.
    /// </summary>
    private static OfficeDto BuildScenarioOffice(int seq, string name, string code)
    {
        return new OfficeDto
        {
            事業所SEQ = GallenoSeq.Existing(seq),
            事業所コード = code,
            事業所名称 = name,
            事業所カナ名 = "イーツーイーロードシッパイテストジギョウショ",
            事業所略称 = "E2E失敗",
            事業所カナ略称 = "イーツーイーシッパイ",
            事業形態区分 = "1",
            郵便番号 = "1000005",
            都道府県コード = "13",
            住所1 = "千代田区丸の内",
            住所2 = "1-1-1",
            電話番号 = "03-0000-0000",
            代表者氏名 = "試験 太郎",
            代表者カナ名 = "シケン タロウ",
            事業開始年月日 = "20200401",
            決算月 = "3",
        };
    }

    /// <summary>
    /// Any SEQ other than 9002 yields office 9001. The only caller passes a key of the counter
    /// dictionary, so in practice this is 9001 or 9002.
    /// </summary>
    private static OfficeDto BuildScenarioOffice(int seq)
    {
        return seq == ScenarioOfficeSeq2
            ? BuildScenarioOffice(ScenarioOfficeSeq2, ScenarioOfficeName2, ScenarioOfficeCode2)
            : BuildScenarioOffice(ScenarioOfficeSeq, ScenarioOfficeName, ScenarioOfficeCode);
    }

    /// <summary>
    /// シナリオ用事業所の詳細取得回数を 0 に戻す。
    /// </summary>
    public void ResetScenario()
    {
        // The keys are copied first because the loop writes back into the same dictionary.
        foreach (var key in _scenarioDetailAttempts.Keys.ToList())
        {
            _scenarioDetailAttempts[key] = 0;
        }
    }

    /// <summary>
    /// 内側の一覧の末尾にシナリオ用事業所 9001／9002 を追加して返す。
    /// </summary>
    public async Task<IReadOnlyList<OfficeDto>> GetListAsync()
    {
        // The inner result is copied into a new list, and the scenario offices go at its end.
        // Fresh DTO instances are built on each call.
        var offices = new List<OfficeDto>(await _inner.GetListAsync())
        {
            BuildScenarioOffice(ScenarioOfficeSeq, ScenarioOfficeName, ScenarioOfficeCode),
            BuildScenarioOffice(ScenarioOfficeSeq2, ScenarioOfficeName2, ScenarioOfficeCode2),
        };
        return offices;
    }

    /// <summary>
    /// シナリオ用事業所は初回取得で例外を投げ、2 回目以降はプレビュー用の詳細を返す。
    /// それ以外の事業所は内側に委譲する。
    /// </summary>
    public Task<OfficeDetailWork> GetDetailAsync(GallenoSeq 事業所SEQ)
    {
        // SEQs without a counter entry skip all scenario handling and go straight to the inner
        // service.
        if (_scenarioDetailAttempts.ContainsKey((int)事業所SEQ))
        {
            // The counter is incremented before the test. For 9001, the first call makes it 1 and
            // throws. The second call makes it 2 and returns a detail. After ResetScenario, the
            // next call throws again. The method is not async, so the exception comes from the
            // call itself and is not stored in a returned Task.
            if (++_scenarioDetailAttempts[(int)事業所SEQ] == 1)
            {
                throw new InvalidOperationException(
                    "E2E: 事業所詳細の初回取得を意図的に失敗させています (想定フロー: 再取得で回復)。");
            }
            // The detail is built from the same DTO that the list shows, so the list row and the
            // detail screen agree.
            return Task.FromResult(OfficeDetailWorkMapper.FromOfficeDtoForPreview(BuildScenarioOffice((int)事業所SEQ)));
        }
        return _inner.GetDetailAsync(事業所SEQ);
    }

    /// <summary>
    /// Scenario SEQs get no special handling in the forwarding members below.
    /// </summary>
    public Task<string> GetAddressPrefCodeAsync(GallenoSeq 事業所SEQ)
    {
        return _inner.GetAddressPrefCodeAsync(事業所SEQ);
    }

    public Task<bool> IsCodeDuplicateAsync(string 事業所コード, GallenoSeq excludeSeq)
    {
        return _inner.IsCodeDuplicateAsync(事業所コード, excludeSeq);
    }

    public Task<IReadOnlyList<OfficeCalcClassification>> GetCalcClassificationsAsync()
    {
        return _inner.GetCalcClassificationsAsync();
    }

    public Task<IReadOnlyList<OfficeCodeOption<KenpoUnionSeq>>> GetKenpoUnionOptionsAsync()
    {
        return _inner.GetKenpoUnionOptionsAsync();
    }

    public Task<IReadOnlyList<OfficeCodeOption<KikinOrgSeq>>> GetKikinOrgOptionsAsync()
    {
        return _inner.GetKikinOrgOptionsAsync();
    }

    public Task<IReadOnlyList<OfficeCodeOption<JimuUnionSeq>>> GetJimuUnionOptionsAsync()
    {
        return _inner.GetJimuUnionOptionsAsync();
    }

    public Task<IReadOnlyList<JimuUnionRohoNumber>> GetJimuUnionRohoNumbersAsync(string 事務組合コード)
    {
        return _inner.GetJimuUnionRohoNumbersAsync(事務組合コード);
    }
    public Task<IReadOnlyList<JimuUnionBankAccountDto>> GetJimuUnionBankAccountsAsync(string 事務組合コード)
    {
        return _inner.GetJimuUnionBankAccountsAsync(事務組合コード);
    }

    /// <summary>
    /// Saving a scenario office is passed to the inner service. GetDetailAsync still rebuilds the
    /// fixed DTO for 9001 and 9002, so a saved change is not shown there.
    /// </summary>
    public Task<OfficeSaveDetailResult> SaveDetailAsync(
        OfficeDetailWork work,
        OfficeDetailWork baseline,
        IReadOnlyList<LocationDto> provisionalLocations,
        IReadOnlyList<LocationDto> existingLocationUpdates,
        IReadOnlyList<int> existingLocationDeletes)
    {
        return _inner.SaveDetailAsync(work, baseline, provisionalLocations, existingLocationUpdates, existingLocationDeletes);
    }

    public Task<BulkOfficeSaveResult> SaveBulkAsync(IReadOnlyList<BulkOfficeItem> items)
    {
        return _inner.SaveBulkAsync(items);
    }

    public Task<Guid> StartCopyAsync(GallenoSeq sourceSeq, OfficeCopyRequest request)
    {
        return _inner.StartCopyAsync(sourceSeq, request);
    }

    public Task<OfficeCopyJobStatus> GetCopyJobStatusAsync(Guid jobId)
    {
        return _inner.GetCopyJobStatusAsync(jobId);
    }

    public Task<IReadOnlyList<OfficeActiveCopyJob>> GetActiveCopyJobsAsync()
    {
        return _inner.GetActiveCopyJobsAsync();
    }

    /// <summary>
    /// Deleting a scenario office does not remove it from GetListAsync, which always appends both
    /// offices.
    /// </summary>
    public Task DeleteAsync(GallenoSeq 事業所SEQ)
    {
        return _inner.DeleteAsync(事業所SEQ);
    }

    /// <summary>
    /// These default values apply only when the caller's static type is E2EOfficeService. Calls
    /// made through IOfficeService take the interface's defaults.
    /// </summary>
    public Task<MasterImportResult> ImportOfficeAsync(
        IReadOnlyList<OfficeImportRowDto> officeRows,
        IReadOnlyList<OfficeSettingImportRowDto> officeSettingRows,
        IReadOnlyList<OfficeSyahoImportRowDto> officeSyahoRows,
        IReadOnlyList<OfficeRouhoSettingImportRowDto> officeRouhoSettingRows,
        DuplicateHandling duplicateHandling = DuplicateHandling.Overwrite,
        IReadOnlyList<string>? boundOfficeFields = null,
        IReadOnlyList<string>? boundOfficeSettingFields = null,
        IReadOnlyList<string>? boundOfficeSyahoFields = null,
        IReadOnlyList<string>? boundOfficeRouhoSettingFields = null)
    {
        return _inner.ImportOfficeAsync(officeRows, officeSettingRows, officeSyahoRows, officeRouhoSettingRows, duplicateHandling, boundOfficeFields, boundOfficeSettingFields, boundOfficeSyahoFields, boundOfficeRouhoSettingFields);
    }

    public Task<MasterImportResult> ImportOfficeRouhoAsync(
        IReadOnlyList<OfficeRouhoImportRowDto> rows,
        DuplicateHandling duplicateHandling = DuplicateHandling.Overwrite,
        IReadOnlyList<string>? boundFieldIds = null)
    {
        return _inner.ImportOfficeRouhoAsync(rows, duplicateHandling, boundFieldIds);
    }

    public Task<IReadOnlyList<OfficeRouhoKeyDto>> GetOfficeRouhoKeysAsync()
    {
        return _inner.GetOfficeRouhoKeysAsync();
    }
}
