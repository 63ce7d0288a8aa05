/*
 * Runs a Blazor dialog that edits one 労保 entry of a 事業所 and also shows a 事業場 selector. The 事業場
 * options merge the existing locations with staged provisional additions, edits and deletions that
 * the owner supplies as parameters. Changes made in the 事業場確認 sub-window come back through
 * callbacks, which forward them to the owner's delegates and then rebuild the options. On OK, the
 * dialog validates every field through RouhoEntryValidation, builds a cloned OfficeRouhoEntry,
 * passes it to OnConfirmed and closes; a delete mark skips validation. Cancel compares a field
 * snapshot with its baseline and asks for confirmation before discarding.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.ValueObjects;
using Lanletro.Domain.GALLENO.Internal;
using Lanletro.Domain.GALLENO.Components;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Domain.GALLENO.Services.Location;
using Lanletro.Shared.Dirty;
using Lanletro.Shared.Galleno;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>GALLENO-USER-010 — 労保情報 編集 sub-dialog.</summary>
public partial class GallenoRouhoEntryDialog : ComponentBase, IDirtyAware, IDisposable
{
    // 本社 key in the 事業場 selector is "0"; its display code is "00".
    private const string HonshaKey = "0";
    /// <summary>
    /// IsHonshaCode compares canonicalized 事業場コード values with this code, and ResolveJigyobaCode
    /// returns it for the synthetic 本社 option.
    /// </summary>
    private const string HonshaCode = "00";
    // MessageBox close-confirmation re-entrancy guard.
    private bool _confirmingDiscard;

    private const string HelpPage = "NSJ100";

    // 成立区分 codes.
    private const string SeiritsuNotJoin = "0";
    /// <summary>
    /// OnSeiritsuChanged restores the common defaults only for the individual and admin codes; the
    /// not-join code only feeds IsNotJoin into validation.
    /// </summary>
    private const string SeiritsuIndividual = "1";
    private const string SeiritsuAdmin = "2";

    // 適用区分 codes.
    private const string TekiyoBoth = "1";
    /// <summary>
    /// TekiyoBoth counts for both TekiyoHasRousai and TekiyoHasKoyo, so "1" enables the 労災 and 雇用
    /// checks, "2" only 労災 and "3" only 雇用.
    /// </summary>
    private const string TekiyoRousai = "2";
    private const string TekiyoKoyo = "3";

    // 保険料支払区分 codes.
    private const string PayCash = "0";
    /// <summary>
    /// Only PayTransfer makes OnPayChangedAsync reload the 事務組合銀行 list, and it resets the bank
    /// selection.
    /// </summary>
    private const string PayTransfer = "1";
    private const string PayAccTransfer = "2";

    private bool _loading;
    /// <summary>
    /// A new entry makes EnforcesCodeRange true whether or not the code was changed.
    /// </summary>
    private bool _isNew;

    /// <summary>
    /// When set, OnOk skips all validation and reports Deleted = true; HasUnsavedChanges also
    /// compares it with _baseDeleted.
    /// </summary>
    private bool _deleteMarked;

    /// <summary>
    /// BuildSnapshot formats both dates as yyyyMMdd, so a difference only in the time of day does
    /// not count as a change.
    /// </summary>
    private DateTime? _seiritsuDate;
    private DateTime? _syometsuDate;

    /// <summary>
    /// Section anchors that GoToSection scrolls to through JS.
    /// </summary>
    private ElementReference _secBasic;
    private ElementReference _secRosai;
    private ElementReference _secKoyo;
    // Focus anchor for first-error navigation.
    private ElementReference _formRoot;

    private ElementReference _modalRoot;
    /// <summary>
    /// OnOk calls Request on it when validation fails, passing whether any section had to be
    /// expanded.
    /// </summary>
    private FirstErrorFocusController _errorFocus = null!;
    // 成立年月日 / 消滅年月日 date fields; checked for incomplete input on OK.
    private NsDateValidationScope? _dateScope;
    private bool _winKeysInited;
    private bool _sectionSpyInited;
    private DotNetObjectReference<GallenoRouhoEntryDialog> _selfRef = null!;

    // Dropdown component references, validated on OK.
    private NsDropDown<string> _seiritsuDrop = null!;
    private NsDropDown<string> _tekiyoDrop = null!;
    private NsDropDown<string> _calcDrop = null!;
    private NsDropDown<string> _jimuUnionDrop = null!;
    private NsDropDown<string> _payDrop = null!;
    private NsDropDown<string> _kohoKbnDrop = null!;
    // Linked 労災 分類 pair.
    private NsCodeLinkedDropDown _rosaiCodeGroup = null!;

    /// <summary>
    /// Baseline for the delete mark; toggling the mark makes the dialog dirty even when every field
    /// still matches the snapshot.
    /// </summary>
    private bool _baseDeleted;

    /// <summary>
    /// OnOk sets this when the validation result contains a KohoGallenoNo error.
    /// </summary>
    private bool _kohoGallenoNoRequiredError;

    /// <summary>Number of staged 事業場 changes shown on the badge.</summary>
    private int StagedLocationBadgeCount =>
        ProvisionalLocations.Count(l => !ProvisionalLocationDeletes.Contains((int)l.事業場SEQ)) +
        ExistingLocationEdits.Keys.Count(seq => !ExistingLocationDeletes.Contains(seq)) +
        ExistingLocationDeletes.Count;

    /// <summary>Label of the synthetic 本社 option used when no 本社 事業場 is registered.</summary>
    private string HonshaSyntheticLabel => (HonshaCode + " " + 事業所名称).Trim();

    /// <summary>
    /// Initializes the 事業場 selector and selects the loaded 事業場SEQ; a SEQ that is not
    /// among the options falls back to 本社.
    /// </summary>
    private void InitLocations()
    {
        // FindHonshaLocationSeq and RebuildJigyobaOptions read _existingLocations, so it has to be
        // assigned before the first rebuild.
        _existingLocations = ExistingLocations;
        RebuildJigyobaOptions();
        // A null Item starts at HonshaKey "0". ResolveInitialJigyobaSeq checks the key against the
        // map, so the map must already be built.
        _jigyobaSeq = ResolveInitialJigyobaSeq(Item?.事業場SEQ.ToString() ?? HonshaKey);
        // The second rebuild runs after _jigyobaSeq is set, because IsJigyobaOptionListed keeps a
        // row pending deletion in the option order only while it is the selected key.
        RebuildJigyobaOptions();
    }

            /// <summary>
            /// Returns the lowest SEQ among existing locations not marked for deletion whose
            /// effective code (the staged edit when present, otherwise the stored code) is a 本社
            /// code. Failing that, it returns the first such provisional location in list order, or
            /// null. Example: existing SEQ 5 with stored code "00" and SEQ 3 edited to "00" gives
            /// 3.
            /// </summary>
            private int? FindHonshaLocationSeq()
            {
                var existing = _existingLocations
                    .Where(l => !ExistingLocationDeletes.Contains((int)l.事業場SEQ))
                    .Select(l => new
                    {
                        Seq = (int)l.事業場SEQ,
                        Code = ExistingLocationEdits.TryGetValue((int)l.事業場SEQ, out var e) ? e.事業場コード : l.事業場コード
                    })
                    .Where(x => IsHonshaCode(x.Code))
                    .OrderBy(x => x.Seq)
                    .Select(x => (int?)x.Seq)
                    .FirstOrDefault();
                // A registered location wins over a provisional one even when the provisional
                // location has a lower SEQ.
                if (existing.HasValue)
                    return existing;
                foreach (var l in ProvisionalLocations)
                    if (!ProvisionalLocationDeletes.Contains((int)l.事業場SEQ) && IsHonshaCode(l.事業場コード))
                        return (int)l.事業場SEQ;
                return null;
            }

            private static bool IsHonshaCode(string? code)
                => LocationValidation.CanonicalizeCode(code) == HonshaCode;

    /// <summary>
    /// Example: an Item with 事業場SEQ 7 that has no option resolves to the 本社 location's SEQ if one
    /// exists, otherwise to the synthetic "0".
    /// </summary>
    private string ResolveInitialJigyobaSeq(string? seq)
    {
        // A null seq is looked up as "", so it also takes the fallback.
        if (!_jigyobaMap.ContainsKey(seq ?? ""))
            return FindHonshaLocationSeq()?.ToString() ?? HonshaKey;
        // The key was found in the map, so seq is not null here.
        return seq!;
    }

    /// <summary>
    /// Rebuilds _jigyobaMap (key to label) and _jigyobaCodes (option order) from scratch. The
    /// synthetic 本社 entry "0" comes first only when no 本社 location exists.
    /// </summary>
    private void RebuildJigyobaOptions()
    {
        // This is recomputed on every rebuild, so adding, re-coding or deleting a 本社 location adds
        // or removes the synthetic option.
        _honshaSynthetic = FindHonshaLocationSeq() is null;
        _jigyobaMap = _honshaSynthetic
            ? new Dictionary<string, string> { { HonshaKey, HonshaSyntheticLabel } }
            : new Dictionary<string, string>();
        _jigyobaCodes = _honshaSynthetic ? [HonshaKey] : new List<string>();
        // LocationDisplayOrder.Arrange decides the row order; this loop only labels the rows and
        // filters them.
        foreach (var row in LocationDisplayOrder.Arrange(
                     _existingLocations, ProvisionalLocations, ExistingLocationEdits))
        {
            var location = row.Location;
            string label;
            if (row.Provisional)
            {
                // For canonical code C and name N, the label is "C N (仮登録)"; Trim drops the edge
                // space when the code is empty.
                label = (LocationValidation.CanonicalizeCode(location.事業場コード) + " "
                         + location.事業場名称 + " (仮登録)").Trim();
                if (ProvisionalLocationDeletes.Contains((int)location.事業場SEQ))
                    label += " (削除予定)";
            }
            else
            {
                // A staged edit of an existing row replaces its code and name in the label.
                var display = ExistingLocationEdits.TryGetValue((int)location.事業場SEQ, out var edited) ? edited : location;
                label = (LocationValidation.CanonicalizeCode(display.事業場コード) + " "
                         + display.事業場名称).Trim();
                if (ExistingLocationDeletes.Contains((int)location.事業場SEQ))
                    label += " (削除予定)";
            }
            var key = location.事業場SEQ.ToString();
            // Every row gets a map label, so name and code lookups still work, but rows pending
            // deletion that are not selected stay out of the ordered list. The ContainsKey check
            // stops a real SEQ 0 row from being listed twice next to the synthetic "0".
            if (!_jigyobaMap.ContainsKey(key) && IsJigyobaOptionListed(row.Provisional, (int)location.事業場SEQ, key))
                _jigyobaCodes.Add(key);
            _jigyobaMap[key] = label;
        }
    }

            /// <summary>
            /// A row pending deletion is listed only while its key is the current selection. The
            /// provisional flag chooses which delete set is checked.
            /// </summary>
            private bool IsJigyobaOptionListed(bool provisional, int seq, string key)
            {
                var pendingDeletion = provisional
                    ? ProvisionalLocationDeletes.Contains(seq)
                    : ExistingLocationDeletes.Contains(seq);
                // Keep an already-committed orphan visible only while its key is selected;
                // stale 削除予定 rows intentionally do not join the option order.
                return !pendingDeletion || key == _jigyobaSeq;
            }

    /// <summary>
    /// Rebuilding after a selection change drops a row pending deletion that was listed only
    /// because it had been selected.
    /// </summary>
    private void OnJigyobaSelected()
    {
        RebuildJigyobaOptions();
    }

    /// <summary>
    /// The key is unique per owner window, so OpenWindow with this singleInstanceKey reactivates an
    /// open 事業場確認 window instead of opening a second one.
    /// </summary>
    private string LocationCheckKey => $"galleno-rouho-location-check-{OwnerWindowId}";

    /// <summary>
    /// Gives the sub-window the staged collections and duplicate codes, plus callbacks bound to
    /// this component. Each callback forwards to the matching parameter delegate and then rebuilds
    /// the options.
    /// </summary>
    private void OpenLocationCheckAsync()
    {
        var parameters = new Dictionary<string, object?>
        {
            ["OwnerWindowId"] = OwnerWindowId,
            ["事業所SEQ"] = 事業所SEQ,
            ["ExistingLocations"] = _existingLocations,
            ["ProvisionalLocations"] = ProvisionalLocations,
            ["ExistingLocationEdits"] = ExistingLocationEdits,
            ["ExistingLocationDeletes"] = ExistingLocationDeletes,
            ["ProvisionalLocationDeletes"] = ProvisionalLocationDeletes,
            ["DuplicateCodes"] = LocationDuplicateCodes,
            ["OnAdd"] = EventCallback.Factory.Create<LocationDto>(this, HandleLocationAdd),
            ["OnUpdate"] = EventCallback.Factory.Create<LocationDto>(this, HandleLocationUpdate),
            ["OnEditExisting"] = EventCallback.Factory.Create<LocationDto>(this, HandleExistingUpdate),
            ["OnMarkDeleteExisting"] = EventCallback.Factory.Create<int>(this, HandleExistingDelete),
            ["OnRestoreExisting"] = EventCallback.Factory.Create<int>(this, HandleExistingRestore),
            ["OnMarkDeleteProvisional"] = EventCallback.Factory.Create<int>(this, HandleProvisionalDelete),
            ["OnRestoreProvisional"] = EventCallback.Factory.Create<int>(this, HandleProvisionalRestore),
            ["OnSelect"] = EventCallback.Factory.Create<int>(this, HandleLocationSelect),
        };
        // Only Reactivated gives user feedback; other outcomes fall through without action.
        switch (SubWindow.OpenWindow(typeof(GallenoProvisionalLocationWindow),
                title: "事業場確認", singleInstanceKey: LocationCheckKey,
                ownerWindowId: OwnerWindowId, parameters: parameters,
                width: 640, height: 720))
        {
            case SubWindowOpenOutcome.Opened:
                break;
            case SubWindowOpenOutcome.Reactivated:
                SnackbarPresets.AlreadyOpen(Snackbar);
                break;
        }
    }

    /// <summary>
    /// A null delegate skips the Invoke, but the options are still rebuilt and the component
    /// re-renders. Every handler below follows the same pattern.
    /// </summary>
    private void HandleLocationAdd(LocationDto dto)
    {
        RegisterProvisionalLocation?.Invoke(dto);
        RebuildJigyobaOptions();
        StateHasChanged();
    }

    private void HandleLocationUpdate(LocationDto dto)
    {
        UpdateProvisionalLocation?.Invoke(dto);
        RebuildJigyobaOptions();
        StateHasChanged();
    }

    private void HandleExistingUpdate(LocationDto dto)
    {
        UpdateExistingLocation?.Invoke(dto);
        RebuildJigyobaOptions();
        StateHasChanged();
    }

    private void HandleExistingDelete(int seq)
    {
        MarkDeleteExistingLocation?.Invoke(seq);
        RebuildJigyobaOptions();
        StateHasChanged();
    }

    private void HandleExistingRestore(int seq)
    {
        RestoreExistingLocation?.Invoke(seq);
        RebuildJigyobaOptions();
        StateHasChanged();
    }

    private void HandleProvisionalDelete(int seq)
    {
        MarkDeleteProvisionalLocation?.Invoke(seq);
        RebuildJigyobaOptions();
        StateHasChanged();
    }

    private void HandleProvisionalRestore(int seq)
    {
        RestoreProvisionalLocation?.Invoke(seq);
        RebuildJigyobaOptions();
        StateHasChanged();
    }

    /// <summary>
    /// The sub-window's selection replaces the current 事業場 key, and the rebuild then applies the
    /// listing rule for rows pending deletion.
    /// </summary>
    private void HandleLocationSelect(int seq)
    {
        _jigyobaSeq = seq.ToString();
        RebuildJigyobaOptions();
        StateHasChanged();
    }

    /// <summary>
    /// Whether key "0" in the 事業場 selector is a loaded row rather than the synthetic
    /// 本社 fallback.
    /// </summary>
    private bool KeyZeroIsRealRow => !_honshaSynthetic && _jigyobaMap.ContainsKey(HonshaKey);

    /// <summary>
    /// Takes the text after the first space of the label once " (仮登録)" is removed, so spaces inside
    /// the name survive. Example: "01 支店 (仮登録)" gives "支店"; a label with no space is returned
    /// whole.
    /// </summary>
    private string ResolveJigyobaName(string? seq)
    {
        // The synthetic 本社 option has no row of its own, so the 事業所 name stands in for it.
        if (seq == HonshaKey && !KeyZeroIsRealRow)
            return 事業所名称 ?? "";
        var raw = Label(_jigyobaMap, seq).Replace(" (仮登録)", "");
        var i = raw.IndexOf(' ');
        return i < 0 ? raw : raw[(i + 1)..];
    }

    /// <summary>
    /// Resolves the 事業場コード for the selected 事業場. Option labels are composed as
    /// 事業場コード + 事業場名称; the synthetic 本社 selection owns the code "00".
    /// </summary>
    private string ResolveJigyobaCode(string? seq)
    {
        // Otherwise the code is the label text before the first space; example: "01 支店" gives
        // "01".
        if (seq == HonshaKey && !KeyZeroIsRealRow)
            return HonshaCode; // 本社
        var label = Label(_jigyobaMap, seq);
        var i = label.IndexOf(' ');
        return i < 0 ? label : label[..i];
    }

    /// <summary>
    /// The code range is checked for new entries, or when the canonical code differs from the
    /// loaded one. An existing entry whose code is unchanged is not range-checked.
    /// </summary>
    private bool EnforcesCodeRange
        => _isNew || !string.Equals(
            RouhoEntryValidation.CanonicalizeCode(Item?.事業所労保コード),
            RouhoEntryValidation.CanonicalizeCode(_code),
            StringComparison.Ordinal);

    /// <summary>現在の入力値から検証入力を組み立てる（OK 時の全項目検証と blur 時の 1 項目検証で共用）。</summary>
    private RouhoEntryValidationInput BuildValidationInput() => new()
    {
        Code = _code,
        Name = _name,
        Seiritsu = _seiritsu,
        EnforceCodeRange = EnforcesCodeRange,
        IsNotJoin = IsNotJoin,
        IsAdmin = IsAdmin,
        Tekiyo = _tekiyo,
        Calc = _calc,
        JimuUnionSeq = _jimuUnionSeq,
        Matsubi = _matsubi,
        Pay = _pay,
        SyometsuRea = _syometsuRea,
        HasSyometsuDate = _syometsuDate is not null,
        Kantoku = _kantokuCode,
        TekiyoHasRousai = TekiyoHasRousai,
        RosaiCode = _rosaiCode,
        Saimoku = _saimoku,
        TekiyoHasKoyo = TekiyoHasKoyo,
        Anteijo = _anteijoCode,
        Koho1 = _koho1,
        Koho2 = _koho2,
        Koho3 = _koho3,
        KohoKbn = _kohoKbn,
        KantokuMap = MasterCache.KantokuMap,
        AnteijoMap = MasterCache.AnteijoMap,
        RosaiMap = MasterCache.RosaiMap,
    };

    private IEnumerable<string> FieldErrors(RouhoEntryField f) => _fieldErrors.Errors(f);
    private void ClearFieldError(RouhoEntryField f) => _fieldErrors.Clear(f);

    /// <summary>
    /// These derived flags read _seiritsu on each access, so they follow OnSeiritsuChanged
    /// immediately.
    /// </summary>
    private bool IsNotJoin => _seiritsu == SeiritsuNotJoin;
    private bool IsIndividual => _seiritsu == SeiritsuIndividual;
    private bool IsAdmin => _seiritsu == SeiritsuAdmin;

    private bool TekiyoHasRousai => _tekiyo is TekiyoBoth or TekiyoRousai;
    private bool TekiyoHasKoyo => _tekiyo is TekiyoBoth or TekiyoKoyo;

    /// <summary>
    /// Each Show* property calls Resolve again with the current 成立, 適用 and 支払 codes; nothing is
    /// cached.
    /// </summary>
    private RouhoVisibility.Flags Visibility => RouhoVisibility.Resolve(_seiritsu, _tekiyo, _pay);
    private bool ShowCommon => Visibility.ShowCommon;
    private bool ShowRosaiSection => Visibility.ShowRosai;
    private bool ShowKoyoSection => Visibility.ShowKoyo;
    private bool ShowJimuBank => Visibility.ShowJimuBank;
    private bool ShowTorihikiBank => Visibility.ShowTorihikiBank;

    /// <summary>
    /// Dirty means the joined field snapshot differs from _baseSnapshot, or the delete mark differs
    /// from its baseline.
    /// </summary>
    public bool HasUnsavedChanges => BuildSnapshot() != _baseSnapshot || _deleteMarked != _baseDeleted;

    /// <summary>
    /// Known codes render as "code:name", unknown codes as the bare code, and null as "".
    /// </summary>
    private string SeiritsuLabel(string? code)
    {
        if (code is null)
            return "";
        return _seiritsuMap.TryGetValue(code, out var name) ? code + ":" + name : code;
    }

    private string KohoLabel(string? code) => MasterCache.CodeName("koho_id", code);

    /// <summary>
    /// Selecting <c>1:個別</c> or <c>2:事務組合</c> restores the common 適用区分 / 計算区分
    /// defaults.
    /// </summary>
    private void OnSeiritsuChanged(string? v)
    {
        // A cleared selection becomes "", which matches none of the 成立区分 codes.
        _seiritsu = v ?? "";
        ClearFieldError(RouhoEntryField.Seiritsu);
        if (IsIndividual || IsAdmin)
            RestoreCommonDefaults();
    }

    /// <summary>Canonicalizes the common 適用区分 / 計算区分 codes.</summary>
    private void RestoreCommonDefaults()
    {
        // Replaces the current codes with RouhoCodes' canonical forms instead of fixed constants.
        _tekiyo = RouhoCodes.CanonicalizeTekiyo(_tekiyo);
        _calc = RouhoCodes.CanonicalizeCalc(_calc);
    }
    private void OnTekiyoChanged(string? v) { _tekiyo = v ?? ""; ClearFieldError(RouhoEntryField.Tekiyo); }

    /// <summary>
    /// After a 計算区分 change, re-validates an already entered <c>_rosaiCode</c>.
    /// </summary>
    private void OnCalcChangedAfter()
    {
        // 計算区分 is part of the validation input, so an entered 労災 code is checked again. An empty
        // code is left alone so it does not show a required error early.
        ClearFieldError(RouhoEntryField.Calc);
        if (!string.IsNullOrEmpty(_rosaiCode))
            RevalidateField(RouhoEntryField.RosaiCode);
    }

    /// <summary>
    /// 保険料支払区分 change → loads the 事務組合銀行 list when 振込 is chosen.
    /// </summary>
    private async Task OnPayChangedAsync(string? v)
    {
        _pay = v ?? "";
        ClearFieldError(RouhoEntryField.Pay);
        if (_pay == PayTransfer)
            await LoadJimuBanksAsync(resetSelection: true);
    }

    private void OnDeleteToggle() => _deleteMarked = true;
    private void OnRestoreToggle() => _deleteMarked = false;

    /// <summary>Native jump to a section body.</summary>
    private async Task GoToSection(ElementReference target, string key)
    {
        // The anchor is set before the scroll, so the active section updates without waiting for
        // the JS report.
        _activeAnchor = key;
        await JS.InvokeVoidAsync("NsBlade.scrollIntoView", target);
    }

    /// <summary>Active section reported by JS.</summary>
    [JSInvokable]
    public Task OnActiveSection(string key)
    {
        // Re-renders only when the key actually changes, so repeated reports of the same section
        // cost nothing.
        if (_activeAnchor != key) { _activeAnchor = key; StateHasChanged(); }
        return Task.CompletedTask;
    }

    /// <summary>Lost-focus checkpoint for the Store-layer field rule.</summary>
    private void OnFieldBlur(string fieldName)
    {
        // Field names that do not parse to RouhoEntryField are ignored.
        if (!Enum.TryParse<RouhoEntryField>(fieldName, out var field))
            return;
        // Only fields that RouhoEntryValidation marks for blur checking are revalidated here; the
        // rest wait for OK.
        if (!RouhoEntryValidation.ValidatesOnBlur(field))
            return;
        RevalidateField(field);
        StateHasChanged();
    }

    /// <summary>Recompute one window-local FieldErrors bucket from the current Store input.</summary>
    private void RevalidateField(RouhoEntryField field)
        => _fieldErrors.Set(field, RouhoEntryValidation.ValidateField(field, BuildValidationInput()).ToArray());

    /// <summary>
    /// Order matters: the delete path, then the incomplete date check, then trimming, full
    /// validation, error display, canonicalization, and finally the callback and close.
    /// </summary>
    private async Task OnOk()
    {
        // Delete skips validation and confirms immediately.
        if (_deleteMarked)
        {
            // The deleted result still carries BuildEntry's unvalidated current values.
            await OnConfirmed.InvokeAsync(new GallenoRouhoEditResult
                { RowId = RowId, Entry = BuildEntry(), Deleted = true });
            MudDialog.Close();
            return;
        }

        // 成立年月日 / 消滅年月日 may be blank, but a started-but-incomplete entry is an error.
        if (_dateScope is not null && await _dateScope.HasIncompleteAsync())
        {
            // Returns before any field errors are computed, so the buckets keep their previous
            // state.
            SnackbarPresets.ErrorInputInvalid(Snackbar);
            return;
        }

        // Trim 事業所労保コード before validation and result assignment.
        _code = (_code ?? "").Trim();

        // Store-layer all-field validation on OK; window-local bucket replacement is the single source.
        var fieldErrors = new Dictionary<RouhoEntryField, IReadOnlyList<string>>(
            RouhoEntryValidation.ValidateAllDetailed(BuildValidationInput()));
        // Replacing the whole bucket set clears errors on fields that now pass.
        _fieldErrors.Replace(fieldErrors);
        // Show the error state on every dropdown.
        _seiritsuDrop?.Validate();
        _tekiyoDrop?.Validate();
        _calcDrop?.Validate();
        _kohoKbnDrop?.Validate();
        _jimuUnionDrop?.Validate();
        _payDrop?.Validate();
        // Only this error raises a separate flag; the other fields show their state through the
        // dropdown Validate calls.
        if (fieldErrors.ContainsKey(RouhoEntryField.KohoGallenoNo))
            _kohoGallenoNoRequiredError = true;
        // 労災分類 (linked) binding force on the SAME store errors (no re-validation).
        if (fieldErrors.ContainsKey(RouhoEntryField.RosaiCode))
            _rosaiCodeGroup?.Validate();

        // Checks the window-local buckets after Replace, which now hold exactly this validation
        // result.
        if (_fieldErrors.HasErrors)
        {
            // Expand every collapsed section, then focus the first error field.
            var expandedAny = !_expBasic || !_expRosai || !_expKoyo;
            // Every section is expanded so the first error field exists to be focused; expandedAny
            // tells the focus controller whether anything was collapsed.
            _expBasic = _expRosai = _expKoyo = true;

            SnackbarPresets.ErrorInputInvalid(Snackbar);
            _errorFocus.Request(expandedAny);
            StateHasChanged();
            return;
        }

        // The committed 事業所労保コード is canonical.
        _code = RouhoEntryValidation.CanonicalizeCode(_code);

        // OnConfirmed is awaited before Close, so the owner receives the canonical code before the
        // dialog goes away.
        await OnConfirmed.InvokeAsync(new GallenoRouhoEditResult
            { RowId = RowId, Entry = BuildEntry(), Deleted = false });
        MudDialog.Close();
    }

    /// <summary>
    /// Builds a copy of the loaded entry (not the shared reference) with the edited fields
    /// written over it.
    /// </summary>
    private OfficeRouhoEntry BuildEntry()
    {
        // Clone keeps the caller's Item unchanged; a null Item starts from a new entry.
        var row = (Item ?? new OfficeRouhoEntry()).Clone();
        row.事業所労保コード = _code;
        row.労働保険名称 = _name;
        row.労保関係成立区分 = _seiritsu;
        row.労保関係適用区分 = _tekiyo;
        row.労保関係計算区分 = _calc;
        row.労保関係成立年月日 = _seiritsuDate;
        row.労保関係消滅年月日 = _syometsuDate;
        row.労保関係消滅理由 = _syometsuRea;
        row.労保担当者氏名 = _tanto;
        // A non-numeric key becomes 0; the synthetic "0" also gives SEQ 0.
        row.事業場SEQ = LocationSeq.FromRaw(int.TryParse(_jigyobaSeq, out var jigyobaSeq) ? jigyobaSeq : 0);
        // The name and code come from the option labels, so they reflect staged edits and the
        // synthetic 本社 rules.
        row.事業場名称 = ResolveJigyobaName(_jigyobaSeq);
        row.事業場コード = ResolveJigyobaCode(_jigyobaSeq);
        row.労保番号1 = _no1;
        row.労保番号2 = _no2;
        row.労保番号3 = _no3;
        row.労保番号4 = _no4;
        row.労保末尾番号 = _matsubi;
        row.労保枝番号 = _eda;
        // Unparseable or empty selections map to raw 0, the same as the other SEQ fields.
        row.事務組合SEQ = JimuUnionSeq.FromRaw(int.TryParse(_jimuUnionSeq, out var jimuUnionSeq) ? jimuUnionSeq : 0);
        row.労保保険料支払区分 = _pay;
        row.取引銀行SEQ = TransBankSeq.FromRaw(int.TryParse(_torihikiSeq, out var torihikiSeq) ? torihikiSeq : 0);
        row.事務組合銀行SEQ = JimuUnionBankSeq.FromRaw(int.TryParse(_jimuBankSeq, out var jimuBankSeq) ? jimuBankSeq : 0);
        row.監督署コード = _kantokuCode;
        row.事業概要 = _gaiyo;
        row.事業種類コード = _rosaiCode;
        // The 細目 code is composed from both the 労災 code and _saimoku; it is not stored alone.
        row.事業種類細目コード = RosaiIndustryCode.Compose(_rosaiCode, _saimoku);
        row.雇保事業所番号1 = _koho1;
        row.雇保事業所番号2 = _koho2;
        row.雇保事業所番号3 = _koho3;
        row.雇保区分 = _kohoKbn;
        row.安定所コード = _anteijoCode;
        return row;
    }

    /// <summary>
    /// Snapshot of the 29 editable fields joined with <c>|</c>, used for change detection.
    /// </summary>
    private string BuildSnapshot() => string.Join("|",
        _code, _name, _seiritsu, _tekiyo, _calc,
        _jigyobaSeq, _no1, _no2, _no3, _no4, _matsubi, _eda,
        _jimuUnionSeq, _pay, _torihikiSeq, _jimuBankSeq,
        _seiritsuDate?.ToString("yyyyMMdd") ?? "",
        _syometsuDate?.ToString("yyyyMMdd") ?? "",
        _syometsuRea, _tanto, _kantokuCode, _gaiyo,
        _rosaiCode, _saimoku,
        _koho1, _koho2, _koho3, _kohoKbn,
        _anteijoCode);

    /// <summary>
    /// Returns right away while a discard confirmation is already open.
    /// </summary>
    private async Task OnCancel()
    {
        // `_confirmingDiscard` is a MessageBox re-entry guard, not edited data, so it stays
        // outside BuildSnapshot.
        if (_confirmingDiscard)
            return; // re-entry guard; the 確認 is still open
        if (HasUnsavedChanges)
        {
            // The guard is set before awaiting the message box, so a second cancel during the wait
            // does nothing.
            _confirmingDiscard = true;
            bool confirmed;
            try
            {
                confirmed = await MsgBoxPresets.ConfirmDiscardChanges(MsgBox);
            }
            finally
            {
                // Cleared in finally, so an exception from the message box cannot leave cancel
                // blocked.
                _confirmingDiscard = false;
            }
            // Declining leaves the dialog open with all edits intact.
            if (!confirmed)
                return; // stay
        }
        MudDialog.Cancel();
    }

    /// <summary>
    /// Returned unchanged in GallenoRouhoEditResult so the owner can tell which row was edited.
    /// </summary>
    [Parameter] public int? RowId { get; set; }
    [Parameter] public OfficeRouhoEntry? Item { get; set; }
    [Parameter] public bool InitiallyDeleted { get; set; }
    /// <summary>Current 事業所SEQ.</summary>
    [Parameter] public GallenoSeq 事業所SEQ { get; set; }
    [Parameter] public bool MainIsNew { get; set; }
    [Parameter] public string 事業所名称 { get; set; } = "";
    [Parameter] public string 事業所コード { get; set; } = "";
    /// <summary>
    /// Used both as the sub-window's owner and in LocationCheckKey.
    /// </summary>
    [Parameter] public Guid OwnerWindowId { get; set; }

    [Parameter] public NsModalDelegationBridge? CloseBridge { get; set; }
    /// <summary>
    /// Receives the edited entry or a delete result before the dialog closes.
    /// </summary>
    [Parameter] public EventCallback<GallenoRouhoEditResult> OnConfirmed { get; set; }
    /// <summary>
    /// The returned int is not used by HandleLocationAdd.
    /// </summary>
    [Parameter] public Func<LocationDto, int>? RegisterProvisionalLocation { get; set; }
    [Parameter] public Action<LocationDto>? UpdateProvisionalLocation { get; set; }
    [Parameter] public Action<LocationDto>? UpdateExistingLocation { get; set; }
    [Parameter] public Action<int>? MarkDeleteExistingLocation { get; set; }
    [Parameter] public Action<int>? RestoreExistingLocation { get; set; }
    [Parameter] public Action<int>? MarkDeleteProvisionalLocation { get; set; }
    [Parameter] public Action<int>? RestoreProvisionalLocation { get; set; }
    /// <summary>
    /// Close is used after OK or delete, and Cancel after a confirmed or clean cancel.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
}
