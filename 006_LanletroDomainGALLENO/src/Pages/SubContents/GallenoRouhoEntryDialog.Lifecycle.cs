/*
 * Sets up, wires and tears down a labor-insurance entry sub-modal. OnInitializedAsync warms the
 * master cache and builds the union and trading-bank option maps. It then copies the incoming
 * entry, or an empty one, into editable fields and, for admins, loads union insurance numbers and
 * union bank accounts, then snapshots the state for dirty tracking. Picking a union or a trailing
 * division refills the four insurance numbers from the loaded union rows. OnAfterRenderAsync sets
 * up JS window keys and the section spy once each, and Dispose undoes those registrations, the
 * dirty registration, the close bridge hook and any open search windows.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Lanletro.Domain.GALLENO.Services.MasterCache;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Domain.GALLENO.Services.TransBank;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Dirty;
using Lanletro.Shared.Galleno;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.ValueObjects;
using SharedHelloWork = Lanletro.Shared.Services.HelloWorkOfficeSearch;
using SharedLaborOffice = Lanletro.Shared.Services.LaborStandardsOfficeSearch;
using System.Net.Http.Json;
using System.Text.Json;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>
/// 事業所登録／労働保険の入力サブモーダル。
/// 閉じる要求は付着ダイアログのブリッジを介して受ける。
/// </summary>
public partial class GallenoRouhoEntryDialog : ComponentBase, IDirtyAware, IDisposable
{
    /// <summary>
    /// 雇保事業所番号が「未記入」かどうか。1枠でも未記入が残ると true。
    /// </summary>
    private bool IsKohoGallenoNoIncomplete =>
        string.IsNullOrEmpty(_koho1) || string.IsNullOrEmpty(_koho2) || string.IsNullOrEmpty(_koho3);

    /// <summary>
    /// On blur the required error is raised if any of the three parts is still empty, and any input
    /// clears it so the message is hidden while the user types.
    /// </summary>
    private void OnKohoGallenoNoBlur(FocusEventArgs e) => _kohoGallenoNoRequiredError = IsKohoGallenoNoIncomplete;
    private void OnKohoGallenoNoInput() => _kohoGallenoNoRequiredError = false;

    /// <summary>雇保事業所番号の必須エラー文言。離脱時に未記入と判定され、なお未記入のときだけ返す。</summary>
    private IEnumerable<string> KohoGallenoNoErrorMessages()
    {
        // Completeness is checked again so that a flag raised on blur shows nothing once all three
        // parts have since been filled.
        if (_kohoGallenoNoRequiredError && IsKohoGallenoNoIncomplete)
        {
            yield return NsValidationMessages.Required;
        }
    }

    private void InitJimuUnions()
    {
        _jimuUnionOpts = JimuUnionOptions;
        // Keys are the SEQ as a string and labels are "code name" trimmed, so an option with an
        // empty name shows just its code; a duplicate SEQ makes ToDictionary throw.
        _jimuUnionMap = JimuUnionOptions.ToDictionary(o => o.SEQ.ToString(), o => $"{o.コード} {o.名称}".Trim());
        _jimuUnionCodes = _jimuUnionMap.Keys.ToList();
    }

    /// <summary>事務組合選択時：労保データを取得し、保険料支払区分=1 なら銀行口座も取得する。</summary>
    private async Task OnJimuUnionSelectedAsync()
    {
        ClearFieldError(RouhoEntryField.JimuUnion);
        // Rows must be loaded before ApplyMatsubiRoho reads them, and banks are reloaded with
        // reset only for the transfer payment type, so a bank chosen under the previous union is
        // cleared.
        await LoadJimuRohoAsync();
        ApplyMatsubiRoho();
        if (_pay == PayTransfer) await LoadJimuBanksAsync(true);
    }

    /// <summary>
    /// 選択中の事務組合コードから、末尾区分ごとの労保番号を取得する。
    /// 取得に失敗した場合は空とする。
    /// </summary>
    private async Task LoadJimuRohoAsync()
    {
        _jimuRoho = new();
        // The list is reset first so that an unparsable or zero selection, such as "" or "0",
        // leaves no rows from a previous union.
        if (!int.TryParse(_jimuUnionSeq, out var seq) || seq == 0) return;
        // The SEQ is mapped back to the union code that the service takes; an unknown SEQ yields
        // no code and empty rows.
        var code = _jimuUnionOpts.FirstOrDefault(o => (int)o.SEQ == seq)?.コード;
        if (string.IsNullOrEmpty(code)) return;
        // Any failure leaves the rows empty, so ApplyMatsubiRoho then blanks the four numbers.
        try
        {
            var rows = await OfficeService.GetJimuUnionRohoNumbersAsync(code);
            _jimuRoho = rows.ToList();
        }
        catch { _jimuRoho = new(); }
    }

    /// <summary>事務組合銀行口座を取得する。<paramref name="resetSelection"/> は組合変更時のみ選択を解除する。</summary>
    private async Task LoadJimuBanksAsync(bool resetSelection)
    {
        // Both collections are reset before the lookup so that no union, or a failed call, leaves
        // no bank choices.
        _jimuBankMap = new Dictionary<string, string>();
        _jimuBankCodes = new List<string>();
        var code = int.TryParse(_jimuUnionSeq, out var seq) && seq != 0
            ? _jimuUnionOpts.FirstOrDefault(o => (int)o.SEQ == seq)?.コード
            : null;
        if (!string.IsNullOrEmpty(code))
        {
            try
            {
                var rows = await OfficeService.GetJimuUnionBankAccountsAsync(code);
                // Labels are "code:bank branch" with the trailing space trimmed when the branch
                // name is empty.
                _jimuBankMap = rows.ToDictionary(b => b.事務組合口座SEQ.ToString(), b =>
                    $"{b.事務組合口座コード}:{b.銀行名称} {b.支店名称}".TrimEnd());
                _jimuBankCodes = _jimuBankMap.Keys.ToList();
            }
            catch { _jimuBankMap = new(); _jimuBankCodes = new(); }
        }

        // reset 時のみ、選択肢に無い値は空扱い
        if (resetSelection && !_jimuBankMap.ContainsKey(_jimuBankSeq))
            _jimuBankSeq = "";
    }

    private void OnMatsubiChanged()
    {
        ClearFieldError(RouhoEntryField.Matsubi);
        ApplyMatsubiRoho();
    }

    private void ApplyMatsubiRoho()
    {
        // Only admins get numbers synced from the union; for other users the four numbers stay as
        // entered.
        if (!IsAdmin) return;
        // 末尾区分一致の行で労保番号1/2/3/4 を更新、皆無は空
        var match = _jimuRoho.FirstOrDefault(r => r.事務組合労働保険末尾区分 == _matsubi);
        // With no matching row, including when no rows were loaded, all four numbers become empty.
        _no1 = match?.労保番号1 ?? "";
        _no2 = match?.労保番号2 ?? "";
        _no3 = match?.労保番号3 ?? "";
        _no4 = match?.労保番号4 ?? "";
    }

    private void InitTransBanks()
    {
        // The bank code is canonicalized before it is shown, and the key is the bank SEQ as a
        // string, matching what ResolveSelection checks against.
        _transBankMap = TransBanks.ToDictionary(t => t.取引銀行SEQ.ToString(), t =>
            $"{TransBankValidation.CanonicalizeCode(t.取引銀行コード)}:{t.銀行名} {t.支店名}".TrimEnd());
        _transBankCodes = _transBankMap.Keys.ToList();
    }

    // ----- 保存値の正本どおりの解釈 -----

    private static string Label(IReadOnlyDictionary<string, string> map, string code) =>
        RouhoCodes.Label(map, code);

    private static string ExtractSaimoku(string? saimokuCode) =>
        RosaiIndustryCode.ExtractSaimoku(saimokuCode);

    /// <summary>サブウィンドウのタイトル文字列（事業所詳細 / 労働保険登録 / ...）の組み立て。</summary>
    private string RouhoSubWindowTitle(params string[] tail) =>
        SubWindowTitle.Search(
            SubWindowTitle.Detail("事業所詳細",
                null,
                MainIsNew ? null : SubWindowTitle.Entity(事業所コード, 事業所名称)),
            new[] { "労働保険登録" }.Concat(tail ?? Array.Empty<string>()).ToArray());

    // ----- 検索サブウィンドウ -----

    private string KantokuSearchKey => $"galleno-rouho-kantoku-search-{OwnerWindowId}";
    /// <summary>
    /// Both keys include OwnerWindowId, so each owner window has its own search window; opening
    /// with the same key again reactivates the existing one.
    /// </summary>
    private string AnteijoSearchKey => $"galleno-rouho-anteijo-search-{OwnerWindowId}";

    protected override async Task OnInitializedAsync()
    {
        // The focus controller is created before the first render because OnAfterRenderAsync uses
        // it on every render.
        _errorFocus = new FirstErrorFocusController(JS, 250);
        // Dirty registration is per owner window, and the close bridge request is routed to
        // OnCancel; Dispose reverses both.
        DirtyRegistry.Register(this, OwnerWindowId);
        if (CloseBridge is not null)
            CloseBridge.CloseRequested = OnCancel;
        _isNew = RowId is null;
        _deleteMarked = _baseDeleted = InitiallyDeleted;
        _jpSeiritsu = _jpSyometsu = InitialIsJapanese;
        // _loading stays true across the awaits below until every field is filled.
        _loading = true;
        // The cache must be warmed before the code maps and Rosai data below are read.
        await MasterCache.EnsureWarmedAsync();
        _kohoCodes = MasterCache.CodeMap("koho_id").Keys.ToList();
        _rosaiCodes = MasterCache.RosaiMap.Keys.ToList();
        _rosaiLabel = MasterCache.RosaiName;
        // Option maps are built before the entry is copied because ResolveSelection checks the
        // stored union and bank SEQs against their keys.
        InitJimuUnions();
        InitLocations();
        InitTransBanks();

        var r = Item ?? new OfficeRouhoEntry();
        _code = r.事業所労保コード ?? "";
        _name = r.労働保険名称 ?? "";
        _seiritsu = RouhoCodes.CanonicalizeSeiritsu(r.労保関係成立区分);
        _tekiyo = RouhoCodes.CanonicalizeTekiyo(r.労保関係適用区分);
        _calc = RouhoCodes.CanonicalizeCalc(r.労保関係計算区分);
        _jigyobaSeq = ResolveInitialJigyobaSeq(r.事業場SEQ.ToString());
        _no1 = r.労保番号1 ?? "";
        _no2 = r.労保番号2 ?? "";
        _no3 = r.労保番号3 ?? "";
        _no4 = r.労保番号4 ?? "";
        _matsubi = r.労保末尾番号 ?? "";
        _eda = r.労保枝番号 ?? "";
        // An unset SEQ becomes "" before being resolved against the candidate union codes.
        _jimuUnionSeq = CandidateSeqCanonicalizer.ResolveSelection(
            r.事務組合SEQ.IsUnset() ? "" : r.事務組合SEQ.ToString(), _jimuUnionCodes);
        _pay = RouhoCodes.CanonicalizePay(r.労保保険料支払区分);
        _torihikiSeq = CandidateSeqCanonicalizer.ResolveSelection(
            r.取引銀行SEQ.IsUnset() ? "" : r.取引銀行SEQ.ToString(), _transBankCodes);
        // The union bank SEQ is kept as stored without checking candidates, because the union's
        // banks are not loaded yet at this point.
        _jimuBankSeq = r.事務組合銀行SEQ.IsUnset() ? "" : r.事務組合銀行SEQ.ToString();
        _syometsuDate = r.労保関係消滅年月日;
        _seiritsuDate = r.労保関係成立年月日;
        _syometsuRea = RouhoCodes.CanonicalizeSyometsuReason(r.労保関係消滅理由);
        _tanto = r.労保担当者氏名 ?? "";
        _kantokuCode = r.監督署コード ?? "";
        _gaiyo = r.事業概要 ?? "";
        _rosaiCode = r.事業種類コード ?? "";
        _saimoku = ExtractSaimoku(r.事業種類細目コード);
        _koho1 = r.雇保事業所番号1 ?? "";
        _koho2 = r.雇保事業所番号2 ?? "";
        _koho3 = r.雇保事業所番号3 ?? "";
        _kohoKbn = r.雇保区分 ?? "";
        _anteijoCode = r.安定所コード ?? "";

        // 事務組合同期情報は管理者のみ
        if (IsAdmin) await LoadJimuRohoAsync();
        // Reset is false here so that the stored bank SEQ survives even if it is missing from the
        // loaded accounts.
        if (IsAdmin && _pay == PayTransfer) await LoadJimuBanksAsync(false);

        _loading = false;
        // The baseline is taken after all loading, so values filled in by the loads count as the
        // starting state rather than as user edits.
        _baseSnapshot = BuildSnapshot();
    }

    /// <summary>窓キーの初期化・入口節監視の登録（各一度だけ）と、最初の誤り欄へのフォーカス。</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Each flag is set only after a successful call, so a failed attempt is retried on the
        // next render.
        if (!_winKeysInited)
        {
            try { await JS.InvokeVoidAsync("nsForm.initWindowKeys", _modalRoot); _winKeysInited = true; }
            catch (JSDisconnectedException) { }
            catch { }
        }
        if (!_sectionSpyInited)
        {
            try
            {
                // The reference is reused across retries so that only one is created, and Dispose
                // releases it.
                _selfRef ??= DotNetObjectReference.Create(this);
                await JS.InvokeVoidAsync("NsBlade.initSectionSpy", ".jgyrh-scroll", _selfRef);
                _sectionSpyInited = true;
            }
            catch (JSDisconnectedException) { }
            catch { }
        }
        // Runs after every render; it focuses the first field in error, in display order, when a
        // focus was requested.
        await _errorFocus.FocusIfRequestedAsync(
            _formRoot,
            RouhoEntryValidation.FirstErrorFieldInDisplayOrder(_fieldErrors.Current)?.ToString());
    }

    public void Dispose()
    {
        if (_winKeysInited)
        {
            // These calls are not awaited because Dispose is synchronous, and each runs only if
            // its setup succeeded.
            try { JS.InvokeVoidAsync("nsForm.disposeWindowKeys", _modalRoot); } catch { }
        }
        if (_sectionSpyInited)
        {
            try { JS.InvokeVoidAsync("NsBlade.disposeSectionSpy", ".jgyrh-scroll"); } catch { }
        }
        _selfRef?.Dispose();
        DirtyRegistry.Unregister(this, OwnerWindowId);
        if (CloseBridge is not null)
            CloseBridge.CloseRequested = null;
        // Closing the search windows by key stops them from calling back into a disposed dialog.
        SubWindow.CloseWindowByKey(KantokuSearchKey);
        SubWindow.CloseWindowByKey(AnteijoSearchKey);
        SubWindow.CloseWindowByKey(LocationCheckKey);
    }

    // ----- 下位ウィンドウの起動 -----

    /// <summary>管轄監督署検索を開き、選択結果を監督署コードに反映する。</summary>
    private Task OpenKantokuOfficeSearch()
    {
        var opened = SubWindow.OpenWindow(
            typeof(Lanletro.Shared.Components.LaborStandardsOfficeSearch.NsLaborStandardsOfficeSearchWindowPage),
            null,
            new Dictionary<string, object>
            {
                ["OwnerWindowId"] = OwnerWindowId,
                ["OnSelected"] = new Func<SharedLaborOffice.LaborStandardsOfficeDto, Task>(async l =>
                {
                    // The callback sets the code, revalidates that field and re-renders through
                    // InvokeAsync before moving focus to the Gaiyo field.
                    _kantokuCode = l.監督署コード;
                    RevalidateField(RouhoEntryField.Kantoku);
                    await InvokeAsync(StateHasChanged);
                    await FocusFormFieldAsync("Gaiyo");
                }),
                ["OnClosedWithoutSelection"] = new Func<Task>(() => FocusFormFieldAsync(nameof(RouhoEntryField.Kantoku))),
            },
            RouhoSubWindowTitle("管轄監督署検索"),
            null,
            KantokuSearchKey,
            null,
            null,
            false,
            OwnerWindowId,
            640,
            540);
        // Reactivated means a window with this key was already open, so the user is told by a
        // snackbar instead.
        if (opened == SubWindowOpenOutcome.Reactivated)
            SnackbarPresets.AlreadyOpen(Snackbar);
        return Task.CompletedTask;
    }

    /// <summary>管轄安定所検索を開き、選択結果を安定所コードに反映する。</summary>
    private Task OpenAnteijoOfficeSearch()
    {
        var opened = SubWindow.OpenWindow(
            typeof(Lanletro.Shared.Components.HelloWorkOfficeSearch.NsHelloWorkOfficeSearchWindowPage),
            null,
            new Dictionary<string, object>
            {
                ["OwnerWindowId"] = OwnerWindowId,
                ["OnSelected"] = new Func<SharedHelloWork.HelloWorkOfficeDto, Task>(async h =>
                {
                    // Same flow as the labor-office search, but focus then moves to the OK button.
                    _anteijoCode = h.安定所コード;
                    RevalidateField(RouhoEntryField.Anteijo);
                    await InvokeAsync(StateHasChanged);
                    await FocusOkButtonAsync();
                }),
                ["OnClosedWithoutSelection"] = new Func<Task>(() => FocusFormFieldAsync(nameof(RouhoEntryField.Anteijo))),
            },
            RouhoSubWindowTitle("管轄安定所検索"),
            null,
            AnteijoSearchKey,
            null,
            null,
            false,
            OwnerWindowId,
            640,
            540);
        if (opened == SubWindowOpenOutcome.Reactivated)
            SnackbarPresets.AlreadyOpen(Snackbar);
        return Task.CompletedTask;
    }

    /// <summary>フォーム内の指定欄へフォーカスを移す。</summary>
    private async Task FocusFormFieldAsync(string field)
    {
        try
        {
            // The selector is derived from the field name, and the search is limited to the form
            // root.
            await JS.InvokeVoidAsync(
                "nsForm.focusFirst",
                _formRoot,
                FirstErrorFocus.Selector(field));
        }
        catch
        {
            // nsForm未初期化・入力欄なしのフレームは無視する。
        }
    }

    /// <summary>モーダル内のOKボタンへフォーカスを移す。</summary>
    private async Task FocusOkButtonAsync()
    {
        try
        {
            await JS.InvokeVoidAsync("nsForm.focusFirst", _modalRoot, "[data-ns-field=\"OkButton\"] button");
        }
        catch
        {
            // OKボタンが設置前のフレームは無視する。
        }
    }
}
