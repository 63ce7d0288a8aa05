/*
 * Backs the labor insurance section of the office detail screen. It builds its own grid rows from
 * Work.RouhoList, lets the user add or edit entries in a modal, and writes back the entries that
 * are not pending deletion after each confirmation. Location changes are staged in collections
 * that the modal and the location-check window change through callbacks: new locations with
 * negative SEQs, edits to existing locations, and deletion marks. Locations and trade banks are
 * loaded once per office SEQ and shared by the grid, modal and window. The host page calls the
 * public members to validate staged deletions, push duplicate codes and scroll to errors.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Domain.GALLENO.Fields;
using Lanletro.Domain.GALLENO.Internal;
using Lanletro.Domain.GALLENO.Services.Location;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Domain.GALLENO.Services.TransBank;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Filtering;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.FinanceInst;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.ValueObjects;
using Lanletro.Shared.Diagnostics;

namespace Lanletro.Domain.GALLENO.Pages.SubContents.Sections;

/// <summary>
/// 事業所詳細入力画面の「労働保険」セクション。労働保険一覧グリッドの構築 / 追加・編集モーダルの起動 /
/// 事業場確認子ウィンドウの起動を担う。
/// <para>
/// 行状態モデル: 主 DB 行には保存 SEQ に依らない安定な行 ID (<c>RowId</c>) を持たせ、新規追加行は未保存 SEQ で
/// 登録する。削除予定はグリッドから行を抜かず <see cref="RouhoRow.IsPendingDelete"/> で取り消し線のまま残す。
/// 保存実行はページ側の責務で、本クラスは <see cref="Work"/> に対する同期しか行わない。
/// </para>
/// </summary>
/// <seealso cref="GallenoRouhoEntryDialog"/>
/// <seealso cref="GallenoProvisionalLocationWindow"/>
public partial class GallenoOfficeLaborInsuranceSection : ComponentBase, IAsyncDisposable
{
    /// <summary>このセクションが属する業務メニュー ID。フィルタ使用ログの <c>MenuId</c> に使う。</summary>
    private const string MenuId = "GALLENO_NSJ100";

    /// <summary>
    /// Used for the nsGrid sort UI and the scroll-to-error call. Every JS call in this class sits
    /// in a try/catch that discards failures.
    /// </summary>
    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Opens the location-check child window. The outcome says whether a window with the same
    /// single-instance key was reactivated instead of opened.
    /// </summary>
    [Inject]
    private ISubWindowService SubWindow { get; set; } = default!;

    /// <summary>
    /// Shows the labor insurance entry modal. ShowAsync is awaited, and _activeModalCloseBridge
    /// stays set until that await finishes.
    /// </summary>
    [Inject]
    private INsModalService NsModal { get; set; } = default!;

    /// <summary>事業場一覧取得サービス。</summary>
    [Inject]
    private ILocationService LocationService { get; set; } = default!;

    /// <summary>取引銀行一覧取得サービス。</summary>
    [Inject]
    private ITransBankService TransBankService { get; set; } = default!;

    /// <summary>銀行名 / 支店名解決サービス。</summary>
    [Inject]
    private IFinanceInstService FinanceInst { get; set; } = default!;

    [Inject]
    private IAppSettingsService AppSettings { get; set; } = default!;

    /// <summary>
    /// In this class it is used only for the already-open notice when the location window is
    /// reactivated.
    /// </summary>
    [Inject]
    private Lanletro.Shared.Services.Snackbar.ISnackbarService Snackbar { get; set; } = default!;

    /// <summary>
    /// Records a filter-applied event each time the extinct filter actually changes value.
    /// </summary>
    [Inject]
    private IUsageLog UsageLog { get; set; } = default!;

    // IsJapanese: 日付列を和暦で表示するかどうか。
    [Parameter] public bool IsNew { get; set; } = false;
    /// <summary>
    /// Also affects dirty detection. Date cells are compared by their formatted text, and the same
    /// setting is applied to both the row and its baseline, so toggling it does not by itself mark
    /// cells as changed.
    /// </summary>
    [Parameter] public bool IsJapanese { get; set; } = false;

    /// <summary>主枠ウィンドウの Guid。事業場確認子ウィンドウ / 労働保険登録モーダルの親にする。</summary>
    [Parameter] public Guid OwnerWindowId { get; set; }

    /// <summary>
    /// ホスト画面を労働保険セクションまでスクロールさせる要求。
    /// </summary>
    [Parameter] public EventCallback OnScrollToSection { get; set; }

    /// <summary>
    /// Compared by reference in OnParametersSet. A new instance reseeds all rows and clears every
    /// staged location change, while mutations to the same instance do not. ReplaceRouhoList is
    /// called on it after each confirmed modal.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public OfficeDetailWork Work { get; set; } = new OfficeDetailWork();

    /// <summary>
    /// Supplies the labels used to compare the 労災 and 雇保 cells when deciding which cells of a dirty
    /// row to color.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public OfficeDetailOptions Opts { get; set; } = new OfficeDetailOptions();

    [Parameter]
    [EditorRequired]
    public FieldErrorState<OfficeDetailField> FieldErrors { get; set; } = new FieldErrorState<OfficeDetailField>();

    /// <summary>
    /// Passed straight through to the entry modal as its JimuUnionOptions.
    /// </summary>
    [Parameter]
    public IReadOnlyList<OfficeCodeOption<JimuUnionSeq>> JimuUnions { get; set; } = Array.Empty<OfficeCodeOption<JimuUnionSeq>>();

    // ヘルプの参照先ページ名。
    private const string HelpPage = "NSJ100";

    /// <summary>
    /// 小見出しラベル (<c>MudText</c>) の <c>style</c> 文字列。
    /// </summary>
    private const string SubSectionStyle =
        "margin-top:0.5rem; font-weight:600; color:#616161;";

    // ---------------------------------------------------------------------
    // 労働保険グリッド
    // ---------------------------------------------------------------------

    /// <summary>労働保険一覧グリッド (<c>#jgyof-rouho-host</c>)。ソート解除要求 (<see cref="OnSortClearRequested"/>) に使う。</summary>
    private NsSpreadDataGrid<RouhoRow>? _rouhoGrid;

    /// <summary>OnSortClearRequested を JS から呼び戻すための DotNetObjectReference。</summary>
    private DotNetObjectReference<GallenoOfficeLaborInsuranceSection>? _selfRef;

    /// <summary>労働保険グリッドのホスト要素のセレクタ (nsGrid.initSortUi がヘッダ解決に使う)。</summary>
    private const string RouhoGridSelector = "#jgyof-rouho-host";

    /// <summary>
    /// 共有マスタ (事業場一覧 / 取引銀行一覧) をロード済みの事業所SEQ。
    /// OnParametersSet は親コンポーネントの再レンダー等で何度も呼ばれるため、実際に
    /// 事業所が切り替わった時だけ再ロードし、同一事業所での再レンダーでは再取得しない。
    /// </summary>
    private GallenoSeq? _rouhoSharedLoadedSeq;

    /// <summary>行を構築した元の <see cref="Work"/>。別の Work が渡されたときだけ行を作り直す。</summary>
    private OfficeDetailWork? _seededWork;

    /// <summary>削除予定の事業場を参照する行のエラー表示を有効にするかどうか (<see cref="ValidateStagedLocationDeletes"/> が立てる)。</summary>
    private bool _rouhoShowLocationErrors;

    /// <summary>
    /// Search mode handed to NsFilter.Keyword together with _rouhoSearchText.
    /// </summary>
    private NsKeywordMode _rouhoSearchMode;

    /// <summary>
    /// Starts at Exclude, the enum's zero value, so extinct rows are hidden until the user picks
    /// another menu item.
    /// </summary>
    private RouhoExtinctFilter _rouhoExtinct;

    /// <summary>
    /// Every grid row, including unsaved rows and rows pending deletion. SyncWorkRouhoList rebuilds
    /// Work.RouhoList from this list.
    /// </summary>
    private readonly List<RouhoRow> _rouhoRows = new();
    /// <summary>
    /// Copy of _rouhoRows ordered by code and rebuilt by RebuildRouhoView. The display filters run
    /// over this list each time they are read.
    /// </summary>
    private IReadOnlyList<RouhoRow> _rouhoRowsView = Array.Empty<RouhoRow>();
    /// <summary>
    /// Display snapshots of persisted rows, keyed by integer SEQ and taken when rows are seeded.
    /// RouhoRowDirty and RouhoRowClass compare against it.
    /// </summary>
    private readonly Dictionary<int, OfficeRouhoEntry> _rouhoBaselineBySeq = new();
    /// <summary>
    /// Row ID counter that is never reset, so IDs stay unique even across reseeds for a new Work.
    /// </summary>
    private int _nextRouhoRowId = 1;

    /// <summary>
    /// Locations added in this session and not yet saved. An entry stays here even when marked for
    /// deletion; that mark is tracked in _provisionalLocationDeletes.
    /// </summary>
    private readonly List<LocationDto> _provisionalLocations = new();
    /// <summary>
    /// Next provisional SEQ, counting down from -1. It is reset only when a new Work is seeded.
    /// </summary>
    private int _nextProvisionalLocationSeq = -1;
    /// <summary>
    /// Edited copies of existing locations keyed by integer SEQ. A later edit of the same location
    /// overwrites the earlier copy.
    /// </summary>
    private readonly Dictionary<int, LocationDto> _existingLocationEdits = new();
    /// <summary>
    /// Existing location SEQs marked for deletion. Because this is a set, marking twice or
    /// restoring an unmarked SEQ has no extra effect.
    /// </summary>
    private readonly HashSet<int> _existingLocationDeletes = new();
    /// <summary>
    /// Provisional SEQs marked for deletion. The matching entries remain in _provisionalLocations
    /// so the mark can be undone.
    /// </summary>
    private readonly HashSet<int> _provisionalLocationDeletes = new();

    /// <summary>
    /// Locations loaded for the current office. Empty for an unsaved office or after a failed load.
    /// </summary>
    private IReadOnlyList<LocationDto> _rouhoLocations = Array.Empty<LocationDto>();
    /// <summary>
    /// Trade banks for the current office, with empty bank and branch names filled in where a
    /// lookup succeeded. Empty for an unsaved office or on failure.
    /// </summary>
    private IReadOnlyList<TransBankDto> _rouhoTransBanks = Array.Empty<TransBankDto>();
    /// <summary>
    /// Task of the latest shared load. EnsureRouhoSharedOfficeDataAsync returns this same task to
    /// every caller for the same office, so concurrent callers await one load.
    /// </summary>
    private Task _rouhoSharedLoad = Task.CompletedTask;

    /// <summary>
    /// Codes reported as duplicates through SetDuplicateCodes. Reset to empty whenever rows are
    /// seeded.
    /// </summary>
    private IReadOnlyCollection<string> _rouhoDuplicateCodes = Array.Empty<string>();
    private IReadOnlyCollection<string> _locationDuplicateCodes = Array.Empty<string>();

    /// <summary>
    /// Free-text search read by RouhoMatchesFilter.
    /// </summary>
    private string _rouhoSearchText = "";
    /// <summary>
    /// Date used for extinct checks. RefreshRouhoToday updates it whenever the filtered views are
    /// read, and RouhoRowIsExtinct reads it for row classes.
    /// </summary>
    private DateTime _rouhoToday = DateTime.Today;

    private static readonly string[] _rouhoOrder =
    {
        "RH_CODE", "RH_NAME", "RH_BA", "RH_NO", "RH_TEKIYO", "RH_DATE",
        "RH_END", "RH_SEIRITSU", "RH_CALC", "RH_ROSAI", "RH_KOHO", "RH_BANAME"
    };

    /// <summary>
    /// This runs on every parent re-render, so it reseeds only when a different Work instance
    /// arrives. Seeding rebuilds rows and the baseline. It then resets all staged location state
    /// and the provisional counter, and clears the loaded-office marker so the next ensure call
    /// starts a fresh load even for the same office SEQ.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (ReferenceEquals(_seededWork, Work))
            return;

        _seededWork = Work;
        SeedRouhoRows();
        _provisionalLocations.Clear();
        _nextProvisionalLocationSeq = -1;
        _existingLocationEdits.Clear();
        _existingLocationDeletes.Clear();
        _provisionalLocationDeletes.Clear();
        _rouhoSharedLoadedSeq = null;

        // The load runs in the background without blocking parameter setting. The re-render
        // afterwards lets buttons and conditional markup pick up the loaded lists.
        _ = InvokeAsync(async () =>
        {
            // 取得完了後に再描画してボタン / 条件分岐へ反映する。
            await EnsureRouhoSharedOfficeDataAsync();
            StateHasChanged();
        });
    }

    /// <summary>
    /// The sort UI is attached once, after the first render, when the grid host element is in the
    /// DOM. JS receives the same DotNetObjectReference so it can call back OnSortClearRequested.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
            return;

        _selfRef ??= DotNetObjectReference.Create(this);
        try
        {
            await JS.InvokeVoidAsync("nsGrid.initSortUi", RouhoGridSelector, _selfRef);
        }
        catch { /* nsGrid 未注入でも画面は出す */ }
    }

    /// <summary>
    /// ソートガイド「クリア」要求 (index = 可視列の 0 始まり順序、title = ヘッダ文字列) を
    /// 該当列のソート解除としてグリッドへ反映する。
    /// </summary>
    [JSInvokable]
    public async Task OnSortClearRequested(int index, string title)
    {
        // Returns without effect when the inner grid is not yet available, when the index is out
        // of range, or when the chosen column has no property name.
        var inner = _rouhoGrid?.InnerGrid;
        if (inner == null)
            return;
        var columns = inner.RenderedColumns;
        if (columns == null || index < 0 || index >= columns.Count)
            return;
        // The index is tried first. If that column's title differs, the first column with exactly
        // the given title is used; if none matches, the column at the index is kept.
        var column = columns[index];
        if (!string.Equals(column.Title, title, StringComparison.Ordinal))
        {
            column = columns.FirstOrDefault(c =>
                string.Equals(c.Title, title, StringComparison.Ordinal)) ?? column;
        }
        var sortKey = column.PropertyName;
        if (string.IsNullOrEmpty(sortKey))
            return;

        // The sort is removed by the column's property name rather than by index.
        await inner.RemoveSortAsync(sortKey);
    }

    /// <summary>
    /// Detaches the JS sort UI before releasing the object reference. Errors from the JS side are
    /// swallowed, so the reference is always released.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        try
        {
            await JS.InvokeVoidAsync("nsGrid.disposeSortUi", RouhoGridSelector);
        }
        catch { /* 破棄失敗は無視 */ }
        _selfRef?.Dispose();
    }

    /// <summary>
    /// 労働保険セクションで使う共有マスタ (事業場一覧 / 取引銀行一覧) を、
    /// 事業所が変わったとき 1 回だけ非同期取得する。モーダル等はこの取得完了を待ってから開く。
    /// </summary>
    private Task EnsureRouhoSharedOfficeDataAsync()
    {
        // A load starts only when the office SEQ differs from the one last requested; otherwise
        // the existing task is returned, whether running or finished. Example: two calls while the
        // SEQ stays 12 share one load, and a switch to 15 starts another.
        var seq = Work.事業所SEQ;
        if (_rouhoSharedLoadedSeq != seq)
        {
            // The marker is set before the load starts, so a still-running load for an older SEQ
            // can tell it has been superseded.
            _rouhoSharedLoadedSeq = seq;
            _rouhoSharedLoad = LoadRouhoSharedOfficeDataAsync(seq);
        }
        return _rouhoSharedLoad;
    }

    /// <summary>
    /// Each result is stored only if _rouhoSharedLoadedSeq still equals seq after the await. This
    /// keeps a slow load for a previous office from overwriting data for the current one.
    /// </summary>
    private async Task LoadRouhoSharedOfficeDataAsync(GallenoSeq seq)
    {
        // 未保存の事業所では取得せず空を表示する。
        if (!seq.IsPersisted())
        {
            _rouhoLocations = Array.Empty<LocationDto>();
            _rouhoTransBanks = Array.Empty<TransBankDto>();
            return;
        }

        // ロード失敗は空一覧にフォールバック (一覧・銀行名は参照表示のみ。ロード失敗で編集画面全体を止める必要はない)。
        try
        {
            var locations = await LocationService.GetListAsync(seq);
            if (_rouhoSharedLoadedSeq != seq)
                return;
            _rouhoLocations = locations;
        }
        catch
        {
            if (_rouhoSharedLoadedSeq != seq)
                return;
            // A failed location load leaves an empty list rather than the previous office's list.
            _rouhoLocations = Array.Empty<LocationDto>();
        }

        // 銀行名 / 支店名が空の行は全銀コードから名称を解決して補う。
        try
        {
            // Bank and branch names are looked up in bulk for all banks. A name is filled only
            // when the row's name is empty, its code is present, and the looked-up value is
            // non-null.
            var banks = (await TransBankService.GetListAsync(seq)).ToList();
            var bankNames = await FinanceInst.GetBankNamesAsync(banks.Select(b => b.全銀コード), false);
            var branchNames = await FinanceInst.GetBranchNamesAsync(
                banks.Select(b => (b.全銀コード, b.全銀支店コード)), false);
            foreach (var b in banks)
            {
                if (string.IsNullOrEmpty(b.銀行名) && !string.IsNullOrEmpty(b.全銀コード)
                    && bankNames.TryGetValue(b.全銀コード, out var bn) && bn != null)
                    b.銀行名 = bn;
                // Branch names are keyed by bank code and branch code joined with a hyphen, so
                // both codes must be non-empty.
                if (string.IsNullOrEmpty(b.支店名) && !string.IsNullOrEmpty(b.全銀コード)
                    && !string.IsNullOrEmpty(b.全銀支店コード)
                    && branchNames.TryGetValue(b.全銀コード + "-" + b.全銀支店コード, out var bn2) && bn2 != null)
                    b.支店名 = bn2;
            }
            // This guard runs after all awaits and after the names are filled in place. If the
            // office changed in the meantime, the filled list is dropped.
            if (_rouhoSharedLoadedSeq == seq)
                _rouhoTransBanks = banks;
        }
        catch
        {
            if (_rouhoSharedLoadedSeq == seq)
                _rouhoTransBanks = Array.Empty<TransBankDto>();
        }
    }

    /// <summary>追加行のうち削除予定でない事業場の一覧。</summary>
    public IReadOnlyList<LocationDto> ProvisionalLocations =>
        _provisionalLocations.Where(l => !_provisionalLocationDeletes.Contains((int)l.事業場SEQ)).ToList();

    /// <summary>編集済みの既存事業場のうち削除予定でないものの一覧。</summary>
    public IReadOnlyList<LocationDto> ExistingLocationUpdates =>
        _existingLocationEdits.Values.Where(l => !_existingLocationDeletes.Contains((int)l.事業場SEQ)).ToList();

    /// <summary>削除予定の既存事業場 SEQ の一覧。</summary>
    public IReadOnlyList<int> ExistingLocationDeletes => _existingLocationDeletes.ToList();

    /// <summary>未保存の事業場変更 (追加 / 編集 / 削除予定) があるかどうか。</summary>
    public bool HasStagedLocationChanges =>
        _provisionalLocations.Count > 0 || _existingLocationEdits.Count > 0 || _existingLocationDeletes.Count > 0;

    /// <summary>
    /// Excludes provisional locations marked for deletion, so a location that was added and then
    /// deleted appears in none of these counts.
    /// </summary>
    private int StagedLocationAdds =>
        _provisionalLocations.Count(l => !_provisionalLocationDeletes.Contains((int)l.事業場SEQ));

    /// <summary>
    /// An existing location that is both edited and marked for deletion is counted only as a
    /// deletion.
    /// </summary>
    private int StagedLocationEdits =>
        _existingLocationEdits.Keys.Count(seq => !_existingLocationDeletes.Contains(seq));

    private int StagedLocationDeletes => _existingLocationDeletes.Count;

    /// <summary>未保存の事業場変更の内訳 (1 行 1 件) をツールチップ用に組み立てる。</summary>
    private string StagedLocationSummary()
    {
        // Additions come first, then edits, then deletions, one line each. TrimEnd drops the
        // trailing space left when the name is null.
        var lines = new List<string>();
        foreach (var loc in _provisionalLocations.Where(l => !_provisionalLocationDeletes.Contains((int)l.事業場SEQ)))
            lines.Add(("追加: " + LocationValidation.CanonicalizeCode(loc.事業場コード) + " " + loc.事業場名称).TrimEnd());
        foreach (var kv in _existingLocationEdits.Where(kv => !_existingLocationDeletes.Contains(kv.Key)))
            lines.Add(("編集: " + LocationValidation.CanonicalizeCode(kv.Value.事業場コード) + " " + kv.Value.事業場名称).TrimEnd());
        foreach (var seq in _existingLocationDeletes)
        {
            // Deletions have no staged copy, so their code and name are looked up by SEQ in the
            // loaded location list.
            var deleted = _rouhoLocations.FirstOrDefault(l => l.事業場SEQ.Value == seq);
            lines.Add(("削除: " + LocationValidation.CanonicalizeCode(deleted?.事業場コード) + " " + deleted?.事業場名称).TrimEnd());
        }
        return string.Join("\n", lines);
    }

    /// <summary>
    /// 削除予定の事業場を参照している (削除予定でない) 労働保険があればエラーメッセージを返し、該当行のエラー表示を有効にする。
    /// 問題がなければ null を返す。
    /// </summary>
    public string? ValidateStagedLocationDeletes()
    {
        // A row qualifies when it is not pending deletion itself and its display location SEQ is
        // in either deletion set. Codes are made distinct, and a null code appears as an empty
        // string.
        var codes = _rouhoRows
            .Where(r => !r.IsPendingDelete)
            .Where(r => _existingLocationDeletes.Contains((int)r.Display.事業場SEQ)
                || _provisionalLocationDeletes.Contains((int)r.Display.事業場SEQ))
            .Select(r => r.Entry.事業所労保コード ?? "")
            .Distinct()
            .ToList();
        // The flag is set on every call, so a later call that finds no conflicts also turns the
        // row highlighting off again.
        _rouhoShowLocationErrors = codes.Count > 0;
        if (codes.Count == 0)
            return null;
        return "削除予定の事業場を参照している労働保険 (コード " + string.Join(", ", codes)
            + ") があります。先に該当の労働保険で事業場を変更するか、事業場の削除を取り消してください。";
    }

    /// <summary>保存時に重複と判定された労働保険コード / 事業場コードを設定し、エラー表示へ反映する。</summary>
    public void SetDuplicateCodes(IReadOnlyList<string> rouhoCodes, IReadOnlyList<string> locationCodes)
    {
        // Ordinal sets make lookups exact. Row codes are trimmed before lookup, but the codes
        // passed in are stored as given.
        _rouhoDuplicateCodes = new HashSet<string>(rouhoCodes, StringComparer.Ordinal);
        _locationDuplicateCodes = new HashSet<string>(locationCodes, StringComparer.Ordinal);
        StateHasChanged();
    }

    private bool HasLocationDuplicateError => _locationDuplicateCodes.Count > 0;

    /// <summary>
    /// Rows pending deletion never show a duplicate error, even when their code is listed.
    /// </summary>
    private bool RouhoRowHasDuplicateCode(RouhoRow row) =>
        !row.IsPendingDelete && _rouhoDuplicateCodes.Count > 0
        && _rouhoDuplicateCodes.Contains((row.Entry.事業所労保コード ?? string.Empty).Trim());

    /// <summary>指定コードを持つ削除予定でない労働保険行の件数。</summary>
    public int CountActiveRouhoRowsWithCode(string code) =>
        _rouhoRows.Count(r => !r.IsPendingDelete && (r.Entry.事業所労保コード ?? string.Empty).Trim() == code.Trim());

    /// <summary>セクションまでスクロールし、グリッド内の最初のエラー行を表示範囲に入れる。</summary>
    public async Task ScrollToFirstRouhoErrorAsync()
    {
        // The host scrolls to the section first. JS then scrolls the grid to the first element
        // with the row error class, which RouhoRowClass gives to rows with a duplicate or location
        // error.
        await OnScrollToSection.InvokeAsync();
        try
        {
            await JS.InvokeVoidAsync("nsGrid.scrollIntoViewWithin", RouhoGridSelector, ".jgyof-rouho-row-error");
        }
        catch { /* スクロール失敗は無視 */ }
    }

    /// <summary>
    /// Scrolls only to the section, without targeting any row.
    /// </summary>
    public Task ScrollToRouhoSectionAsync() => OnScrollToSection.InvokeAsync();

    /// <summary>削除予定でない行が削除予定の事業場を参照しているかどうか。</summary>
    private bool RouhoRowHasLocationConflict(RouhoRow row) =>
        !row.IsPendingDelete
        && (_existingLocationDeletes.Contains((int)row.Display.事業場SEQ)
            || _provisionalLocationDeletes.Contains((int)row.Display.事業場SEQ));

    /// <summary>
    /// A location conflict can exist in the data without being shown; it is highlighted only after
    /// ValidateStagedLocationDeletes has found at least one conflicting row.
    /// </summary>
    private bool RouhoRowShowsLocationError(RouhoRow row) =>
        _rouhoShowLocationErrors && RouhoRowHasLocationConflict(row);

    /// <summary>
    /// The combined error also feeds the always-visible rule, so rows with an error stay listed
    /// whatever the filters are.
    /// </summary>
    private bool RouhoRowHasError(RouhoRow row) =>
        RouhoRowHasDuplicateCode(row) || RouhoRowShowsLocationError(row);

    /// <summary>
    /// Uses the cached _rouhoToday, which is refreshed whenever DisplayRouhoRows or
    /// RouhoHiddenByExtinctCount is read.
    /// </summary>
    private bool RouhoRowIsExtinct(RouhoRow row) =>
        RouhoExtinction.IsExtinct(row.Display.労保関係消滅年月日, _rouhoToday);

    /// <summary>追加行を登録し、新たに採番した仮 SEQ を返す。セッション単位で一意になるよう連番する。</summary>
    private int RegisterProvisionalLocation(LocationDto dto)
    {
        // The post-decrement hands out -1, then -2, then -3, so provisional SEQs never repeat
        // until a new Work resets the counter. The DTO is changed in place and stored as it is.
        dto.事業場SEQ = LocationSeq.Provisional(_nextProvisionalLocationSeq--);
        _provisionalLocations.Add(dto);
        return dto.事業場SEQ.Value;
    }

    /// <summary>編集画面でコードを変更した<strong>追加行</strong>の内容を反映する (仮 SEQ は変えず、新規登録のまま保つ)。</summary>
    private void UpdateProvisionalLocation(LocationDto dto)
    {
        // Finds the entry by SEQ and replaces the stored object. An unknown SEQ is ignored.
        var i = _provisionalLocations.FindIndex(l => l.事業場SEQ == dto.事業場SEQ);
        if (i >= 0) _provisionalLocations[i] = dto;
    }

    /// <summary>編集画面で変更した<strong>既存行</strong>の内容を編集済みとして保持する。</summary>
    private void UpdateExistingLocation(LocationDto dto)
    {
        // A clone is stored, so later changes to the passed DTO do not alter the staged edit.
        _existingLocationEdits[(int)dto.事業場SEQ] = dto.Clone();
    }

    /// <summary>事業場確認子ウィンドウの重複起動判定キー (主枠ウィンドウごと)。</summary>
    private string LocationCheckKey => $"galleno-office-location-check-{OwnerWindowId}";

    /// <summary>既存事業場を削除予定へマークする、または削除予定から戻す。</summary>
    private void MarkDeleteExistingLocation(int seq) => _existingLocationDeletes.Add(seq);
    /// <summary>
    /// Removing a SEQ that is not in the set does nothing.
    /// </summary>
    private void RestoreExistingLocation(int seq) => _existingLocationDeletes.Remove(seq);

    /// <summary>追加行を削除予定へマークする、または削除予定から戻す。</summary>
    private void MarkDeleteProvisionalLocation(int seq) => _provisionalLocationDeletes.Add(seq);
    /// <summary>
    /// As with existing locations, restoring an unmarked SEQ does nothing.
    /// </summary>
    private void RestoreProvisionalLocation(int seq) => _provisionalLocationDeletes.Remove(seq);

    /// <summary>事業場確認子ウィンドウを起動する。</summary>
    private async Task OpenLocationCheckWindowAsync()
    {
        // 子ウィンドウは開いた時点の一覧を使うため、開く前に共有マスタの取得完了を待つ。
        await EnsureRouhoSharedOfficeDataAsync();
        // The staged collections are passed as the same objects this section holds, so the
        // window's changes through the callbacks land in the data that the modal and host read.
        // The single-instance key includes OwnerWindowId, so each owner window can have one
        // location-check window.
        var result = SubWindow.OpenWindow(typeof(GallenoProvisionalLocationWindow), null, new Dictionary<string, object?>
        {
            ["OwnerWindowId"] = OwnerWindowId,
            ["事業所SEQ"] = Work.事業所SEQ,
            ["ExistingLocations"] = _rouhoLocations,
            ["ProvisionalLocations"] = _provisionalLocations,
            ["ExistingLocationEdits"] = _existingLocationEdits,
            ["ExistingLocationDeletes"] = _existingLocationDeletes,
            ["ProvisionalLocationDeletes"] = _provisionalLocationDeletes,
            ["DuplicateCodes"] = _locationDuplicateCodes,
            ["ShowSelectButton"] = false,
            ["OnAdd"] = EventCallback.Factory.Create<LocationDto>(this, dto => RegisterProvisionalLocation(dto)),
            ["OnUpdate"] = EventCallback.Factory.Create<LocationDto>(this, UpdateProvisionalLocation),
            ["OnEditExisting"] = EventCallback.Factory.Create<LocationDto>(this, UpdateExistingLocation),
            ["OnMarkDeleteExisting"] = EventCallback.Factory.Create<int>(this, MarkDeleteExistingLocation),
            ["OnRestoreExisting"] = EventCallback.Factory.Create<int>(this, RestoreExistingLocation),
            ["OnMarkDeleteProvisional"] = EventCallback.Factory.Create<int>(this, MarkDeleteProvisionalLocation),
            ["OnRestoreProvisional"] = EventCallback.Factory.Create<int>(this, RestoreProvisionalLocation),
        }, title: "事業場確認", width: 640, height: 720, singleInstanceKey: LocationCheckKey, ownerWindowId: OwnerWindowId);
        // Reactivated means an existing window was brought forward instead of a new one opening,
        // so the user is told it is already open.
        if (result == SubWindowOpenOutcome.Reactivated)
            SnackbarPresets.AlreadyOpen(Snackbar);
    }

    /// <summary>労保関係の日付を表示用に整形する (IsJapanese のとき和暦)。</summary>
    private string FormatRouhoDate(DateTime? d)
    {
        // A null date gives an empty cell.
        if (!d.HasValue) return string.Empty;
        if (!IsJapanese) return d.Value.ToString("yyyy/MM/dd");
        // A new ja-JP culture with JapaneseCalendar is built on each call. In the format, g prints
        // the era name and y the year within that era.
        var cul = new System.Globalization.CultureInfo("ja-JP")
        {
            DateTimeFormat = { Calendar = new System.Globalization.JapaneseCalendar() }
        };
        return d.Value.ToString("ggy年MM月dd日", cul);
    }

    /// <summary>
    /// Rows get fresh row IDs and clones of the Work entries, so editing a row leaves Work
    /// untouched until SyncWorkRouhoList runs. Duplicate codes are reset and the ordered view is
    /// rebuilt. The baseline is taken last so it reflects the freshly seeded rows.
    /// </summary>
    private void SeedRouhoRows()
    {
        _rouhoRows.Clear();
        foreach (var e in Work.RouhoList)
        {
            _rouhoRows.Add(new RouhoRow
            {
                RowId = _nextRouhoRowId++,
                Seq = e.事業所労保SEQ,
                Entry = e.Clone(),
                IsPendingDelete = false
            });
        }

        _rouhoDuplicateCodes = Array.Empty<string>();
        _locationDuplicateCodes = Array.Empty<string>();
        RebuildRouhoView();
        SnapshotRouhoBaseline();
    }

    /// <summary>コード順に並べた一覧を作り直す。検索フィルタは描画時に適用する (<see cref="DisplayRouhoRows"/>)。</summary>
    private void RebuildRouhoView()
    {
        // Orders ordinally with null codes treated as empty strings, which puts them first.
        _rouhoRowsView = _rouhoRows
            .OrderBy(r => r.Entry.事業所労保コード ?? "", StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>検索文字列 / 検索モードによる絞り込み。コード / 名称 / 番号 / 事業場コード / 事業場名称を対象にする。</summary>
    private bool RouhoMatchesFilter(RouhoRow r) =>
        NsFilter.Keyword(_rouhoSearchText, _rouhoSearchMode,
            r.Entry.事業所労保コード,
            r.Entry.労働保険名称,
            r.Display.労働保険番号表示,
            LocationValidation.CanonicalizeCode(r.Display.事業場コード),
            r.Display.事業場名称);

    /// <summary>「消滅」フィルタのメニュー項目。</summary>
    private List<Lanletro.Shared.Components.ContextMenu.NsContextMenuItemData> _rouhoExtinctMenuItems => new()
    {
        RouhoExtinctMenuItem("含めない", RouhoExtinctFilter.Exclude),
        RouhoExtinctMenuItem("含める", RouhoExtinctFilter.Include),
        RouhoExtinctMenuItem("のみ", RouhoExtinctFilter.Only),
    };

    /// <summary>選択中の項目に塗りつぶしの丸アイコンを付ける。</summary>
    private Lanletro.Shared.Components.ContextMenu.NsContextMenuItemData RouhoExtinctMenuItem(string text, RouhoExtinctFilter value) => new()
    {
        Text = text,
        IconKey = _rouhoExtinct == value ? IconKey.CircleFilled : IconKey.None,
        OnClick = () =>
        {
            // Selection is handled synchronously, so the click handler returns a completed task.
            SelectRouhoExtinctFilter(value);
            return Task.CompletedTask;
        }
    };

    /// <summary>選択された消滅フィルタ項目を反映し、使用ログ (<c>GALLENO_NSJ100</c>) に出す。</summary>
    private void SelectRouhoExtinctFilter(RouhoExtinctFilter value)
    {
        // Reselecting the current value neither logs nor re-renders.
        if (_rouhoExtinct == value)
            return;
        _rouhoExtinct = value;
        // The log detail uses the lowercase code from RouhoExtinctCode, for example
        // rouhoExtinct=only.
        UsageLog.FilterApplied(MenuId, "rouhoExtinct=" + RouhoExtinctCode(value));
        StateHasChanged();
    }

    /// <summary>
    /// Any value other than Include or Only, Exclude included, maps to exclude.
    /// </summary>
    private static string RouhoExtinctCode(RouhoExtinctFilter value) =>
        value switch
        {
            RouhoExtinctFilter.Include => "include",
            RouhoExtinctFilter.Only => "only",
            _ => "exclude",
        };

    /// <summary>労保関係消滅の絞り込み。<see cref="RouhoExtinctFilter.Exclude"/> は消滅済み (労保関係消滅年月日が今日以前) を省き、
    /// <see cref="RouhoExtinctFilter.Only"/> は消滅済みだけを残す。</summary>
    private bool RouhoMatchesExtinctFilter(RouhoRow r, DateTime today) =>
        _rouhoExtinct switch
        {
            RouhoExtinctFilter.Exclude => !RouhoExtinction.IsExtinct(r.Display.労保関係消滅年月日, today),
            RouhoExtinctFilter.Only => RouhoExtinction.IsExtinct(r.Display.労保関係消滅年月日, today),
            _ => true,
        };

    /// <summary>絞り込みに関わらず常に表示する行の条件。削除予定 / 編集中 / 行エラーの行は
    /// 一覧から消さない。</summary>
    private bool RouhoRowAlwaysVisible(RouhoRow row) =>
        row.IsPendingDelete || RouhoRowDirty(row) || RouhoRowHasError(row);

    /// <summary>消滅判定用の日付を毎回読み直す (日付をまたいでも古い判定を残さないため)。</summary>
    private DateTime RefreshRouhoToday() => _rouhoToday = DateTime.Today;

    /// <summary>「消滅」フィルタ「含めない」で隠している行数 (常時表示の行と検索条件に合わない行は除く)。</summary>
    private int RouhoHiddenByExtinctCount
    {
        get
        {
            // Only Exclude hides rows by extinction, so the other modes report zero.
            if (_rouhoExtinct != RouhoExtinctFilter.Exclude)
                return 0;
            var today = RefreshRouhoToday();
            // A row is counted only if it would otherwise be shown: not always visible, matching
            // the search, and extinct. Example: three extinct rows, one dirty and one not matching
            // the search, give a count of one.
            return _rouhoRowsView.Count(r => !RouhoRowAlwaysVisible(r)
                && RouhoMatchesFilter(r)
                && RouhoExtinction.IsExtinct(r.Display.労保関係消滅年月日, today));
        }
    }

    private IEnumerable<RouhoRow> DisplayRouhoRows
    {
        get
        {
            var today = RefreshRouhoToday();
            // Always-visible rows bypass both the extinct filter and the search; all other rows
            // must pass both. The query is lazy, so it runs against the current rows each time it
            // is enumerated.
            return _rouhoRowsView.Where(r => RouhoRowAlwaysVisible(r)
                || (RouhoMatchesExtinctFilter(r, today) && RouhoMatchesFilter(r)));
        }
    }

    /// <summary>保存済み行の元値スナップショットを作り直す。</summary>
    private void SnapshotRouhoBaseline()
    {
        _rouhoBaselineBySeq.Clear();
        // Leaves out rows pending deletion and rows whose Seq is not persisted, so rows added in
        // this session never get a baseline. Each snapshot is a clone of the normalized Display,
        // so later row changes do not alter it.
        foreach (var e in _rouhoRows.Where(r => !r.IsPendingDelete && r.Seq.IsPersisted()))
            _rouhoBaselineBySeq[(int)e.Seq] = e.Display.Clone();
    }

    // ---------------------------------------------------------------------
    // モーダル起動 / 反映
    // ---------------------------------------------------------------------

    private async Task OnRouhoRowClick(DataGridRowClickEventArgs<RouhoRow> e)
    {
        // ダブルクリックで編集モーダルを開く。
        if (e.MouseEventArgs.Detail == 2)
            await OpenRouhoEditDialogAsync(e.Item);
    }

    /// <summary>
    /// A new entry gets the lowest free code from SuggestNextRouhoCode, or an empty code when all
    /// 99 are taken.
    /// </summary>
    private Task OpenRouhoAddDialogAsync()
    {
        // 新規行は次の空きコードと、成立区分 / 適用区分 / 計算区分「1」を初期値にする。
        var item = new OfficeRouhoEntry
        {
            事業所労保コード = SuggestNextRouhoCode(),
            労保関係成立区分 = "1",
            労保関係適用区分 = "1",
            労保関係計算区分 = "1"
        };
        // A null row ID marks the dialog as an add, and the entry starts out not deleted.
        return OpenRouhoDialogAsync(null, item, false);
    }

    /// <summary>
    /// The modal edits a clone, so closing without confirming leaves the row unchanged. The
    /// pending-delete flag is passed so the modal can start in the deleted state.
    /// </summary>
    private Task OpenRouhoEditDialogAsync(RouhoRow row) =>
        OpenRouhoDialogAsync(row.RowId, row.Entry.Clone(), row.IsPendingDelete);

    /// <summary>開いている労働保険登録モーダルの閉じる要求の橋渡し (なければ null)。</summary>
    private NsModalDelegationBridge? _activeModalCloseBridge;

    /// <summary>労働保険登録モーダルを開いているかどうか。</summary>
    public bool HasOpenModal => _activeModalCloseBridge is not null;

    /// <summary>開いている労働保険登録モーダルに閉じる要求を出す。
    /// モーダルを開いていなければ何もしない。</summary>
    public Task RequestCloseOpenModalAsync() =>
        _activeModalCloseBridge?.RequestCloseAsync() ?? Task.CompletedTask;

    /// <summary>
    /// 労働保険登録モーダルを開き、確定結果をグリッドへ反映する。フッターと閉じるボタンは置かず、
    /// 背景押下はモーダルへの閉じる要求として扱う。
    /// </summary>
    private async Task OpenRouhoDialogAsync(int? rowId, OfficeRouhoEntry item, bool initiallyDeleted)
    {
        // The shared lists are awaited first because the dictionary captures the list references
        // current at this moment. Opening earlier would hand the modal the old or empty lists.
        await EnsureRouhoSharedOfficeDataAsync();
        // One bridge serves both the backdrop click and the host's RequestCloseOpenModalAsync, so
        // both send close requests through the modal.
        var bridge = new NsModalDelegationBridge();
        var options = new NsModalOptions
        {
            Title = rowId == null ? "労働保険登録 — 新規" : "労働保険登録 — 編集",
            TitleAccentColor = "#416DBF",
            ShowFooter = false,
            ShowCloseButton = false,
            DialogFullCreated = true,
            Width = "64rem",
            Height = "85vh",
            // 背景押下は確定ではなく閉じる扱い。
            OnBackdropClick = bridge.RequestCloseAsync
        };
        // The staging delegates and the staged collections are passed together, so the modal
        // changes and reads the same location state that this section owns.
        var parameters = new Dictionary<string, object?>
        {
            ["RowId"] = rowId,
            ["Item"] = item,
            ["InitiallyDeleted"] = initiallyDeleted,
            ["事業所SEQ"] = Work.事業所SEQ,
            ["MainIsNew"] = IsNew,
            ["事業所名称"] = Work.Basic.事業所名称,
            ["事業所コード"] = Work.Basic.事業所コード,
            ["InitialIsJapanese"] = IsJapanese,
            ["OwnerWindowId"] = OwnerWindowId,
            ["CloseBridge"] = bridge,
            // ロード済みの共有マスタと、事業場確認用の未保存の事業場変更。
            ["ProvisionalLocations"] = _provisionalLocations,
            ["JimuUnionOptions"] = JimuUnions,
            ["ExistingLocations"] = _rouhoLocations,
            ["TransBanks"] = _rouhoTransBanks,
            // 追加行の SEQ 採番はこのセクションで行う。
            ["ExistingLocationEdits"] = _existingLocationEdits,
            ["ExistingLocationDeletes"] = _existingLocationDeletes,
            ["ProvisionalLocationDeletes"] = _provisionalLocationDeletes,
            ["LocationDuplicateCodes"] = _locationDuplicateCodes,
            ["RegisterProvisionalLocation"] = (Func<LocationDto, int>)RegisterProvisionalLocation,
            ["UpdateProvisionalLocation"] = (Action<LocationDto>)UpdateProvisionalLocation,
            ["UpdateExistingLocation"] = (Action<LocationDto>)UpdateExistingLocation,
            ["MarkDeleteExistingLocation"] = (Action<int>)MarkDeleteExistingLocation,
            ["RestoreExistingLocation"] = (Action<int>)RestoreExistingLocation,
            ["MarkDeleteProvisionalLocation"] = (Action<int>)MarkDeleteProvisionalLocation,
            ["RestoreProvisionalLocation"] = (Action<int>)RestoreProvisionalLocation,
            ["OnConfirmed"] = EventCallback.Factory.Create<GallenoRouhoEditResult>(this, OnRouhoConfirmed)
        };

        // The bridge is exposed only for the duration of the await. The finally clears it even if
        // ShowAsync throws, so HasOpenModal does not stay true.
        _activeModalCloseBridge = bridge;
        try
        {
            await NsModal.ShowAsync<GallenoRouhoEntryDialog>(options, parameters);
        }
        finally
        {
            _activeModalCloseBridge = null;
        }

        // Re-renders after the await so row classes and counts reflect any confirmed change.
        StateHasChanged();
    }

    /// <summary>
    /// A null RowId adds an unsaved row. It may already be pending deletion if the user deleted it
    /// in the modal; such a row stays in the grid but is never written to Work. A RowId that
    /// matches no row is ignored.
    /// </summary>
    private void OnRouhoConfirmed(GallenoRouhoEditResult result)
    {
        if (result.RowId == null)
        {
            _rouhoRows.Add(new RouhoRow
            {
                RowId = _nextRouhoRowId++,
                Seq = GallenoRouhoSeq.Unset,
                Entry = result.Entry,
                IsPendingDelete = result.Deleted
            });
        }
        else
        {
            var existing = _rouhoRows.FirstOrDefault(r => r.RowId == result.RowId.Value);
            if (existing != null)
            {
                existing.Entry = result.Entry;
                existing.IsPendingDelete = result.Deleted;
            }
        }

        // The view is rebuilt so a changed code moves the row to its new position. Work then
        // receives only the rows that are not pending deletion.
        RebuildRouhoView();
        SyncWorkRouhoList();
    }

    /// <summary>削除予定でない労保行をコード順に <see cref="Work"/> の一覧へ反映する。</summary>
    private void SyncWorkRouhoList()
    {
        // Passes the row Entry objects themselves, ordered ordinally with null codes first.
        Work.ReplaceRouhoList(_rouhoRows
            .Where(r => !r.IsPendingDelete)
            .OrderBy(r => r.Entry.事業所労保コード ?? "", StringComparer.Ordinal)
            .Select(r => r.Entry));
    }

    /// <summary>「01」〜「99」から、削除予定でない行が使っていない最小のコードを返す (空きがなければ空文字)。</summary>
    private string SuggestNextRouhoCode()
    {
        // A code counts as used only on an exact string match, with no trimming. Example: active
        // codes 01, 02 and 04 give 03. A row pending deletion frees its code.
        var used = _rouhoRows.Where(r => !r.IsPendingDelete).Select(r => r.Entry.事業所労保コード).ToHashSet();
        for (var n = 1; n <= 99; n++)
        {
            // Two-digit zero padding: 1 becomes 01 and 99 stays 99.
            var c = n.ToString("00");
            if (!used.Contains(c))
                return c;
        }
        return "";
    }

    /// <summary>行が元値から変わっていれば真 (新規行、または保存済み行の元値スナップショットとの比較)。削除予定の行は偽。</summary>
    private bool RouhoRowDirty(RouhoRow row)
    {
        // Rows pending deletion are not counted as dirty; their styling comes from the deleted
        // path in RouhoRowClass.
        if (row.IsPendingDelete)
            return false;
        // Unsaved rows are always dirty.
        if (row.Seq.IsUnset())
            return true;
        // A persisted row missing from the baseline counts as dirty. Otherwise every field in
        // RouhoEntryEqual is compared, including fields the grid does not show.
        return !_rouhoBaselineBySeq.TryGetValue((int)row.Seq, out var baseline)
            || !RouhoEntryEqual(row.Display, baseline);
    }

    /// <summary>RowClassFunc: エラー行は行頭の赤縦線と原因セルの赤 tint、dirty / 削除予定の行は
    /// 行頭の青縦線と変更セルの着色、消滅済みの行は文字色の赤を付ける。</summary>
    private string RouhoRowClass(RouhoRow row, int index)
    {
        // エラー行: エラー種別ごとに原因セルを赤く塗り、行頭を赤縦線で示す。
        var extinct = RouhoRowIsExtinct(row);
        // Error rows return early with error classes only, so their dirty or deleted styling is
        // not applied while an error shows.
        var locErr = RouhoRowShowsLocationError(row);
        var dupErr = RouhoRowHasDuplicateCode(row);
        if (locErr || dupErr)
        {
            var parts = new List<string> { "jgyof-rouho-row-error" };
            if (dupErr) parts.Add("jgyof-rouho-e-code");   // 労働保険コードが重複
            if (locErr) // 削除予定の事業場を参照する非削除の労保行
            {
                parts.Add("jgyof-rouho-e-ba");
                parts.Add("jgyof-rouho-e-baname");
            }
            if (extinct)
                parts.Add("jgyof-rouho-row-extinct");
            return string.Join(" ", parts);
        }

        // dirty と削除はどちらも青い左縦線で統一する。
        if (!row.IsPendingDelete && !RouhoRowDirty(row))
            return extinct ? "jgyof-rouho-row-extinct" : "";

        // 変更セルだけ着色するため、どの可視列が保存済みベースラインから変わったかを計算する。
        // 新規行 / 削除予定 / ベースラインのない行は可視列すべてを塗る。
        OfficeRouhoEntry? saved = null;
        // Thanks to the short-circuit, saved is assigned only when the SEQ is persisted.
        var hasBaseline = row.Seq.IsPersisted() && _rouhoBaselineBySeq.TryGetValue((int)row.Seq, out saved);
        bool dCode, dName, dBa, dNo, dTekiyo, dDate, dEnd, dSeiritsu, dCalc, dRosai, dKoho, dBaname;
        if (row.IsPendingDelete || row.Seq.IsUnset() || !hasBaseline)
        {
            dCode = dName = dBa = dNo = dTekiyo = dDate = dEnd = dSeiritsu = dCalc = dRosai = dKoho = dBaname = true;
        }
        else
        {
            // Cells are compared by their displayed text: dates through FormatRouhoDate, and 労災
            // and 雇保 through the Opts labels. A change that renders the same text leaves the cell
            // uncolored, though RouhoRowDirty may still mark the row.
            var v = row.Display;
            var b = saved!;
            dCode = (v.事業所労保コード ?? "") != (b.事業所労保コード ?? "");
            dName = (v.労働保険名称 ?? "") != (b.労働保険名称 ?? "");
            dBa = (v.事業場コード ?? "") != (b.事業場コード ?? "");
            dNo = v.労働保険番号表示 != b.労働保険番号表示;
            dTekiyo = (v.労保関係適用区分 ?? "") != (b.労保関係適用区分 ?? "");
            dDate = FormatRouhoDate(v.労保関係成立年月日) != FormatRouhoDate(b.労保関係成立年月日);
            dEnd = FormatRouhoDate(v.労保関係消滅年月日) != FormatRouhoDate(b.労保関係消滅年月日);
            dSeiritsu = (v.労保関係成立区分 ?? "") != (b.労保関係成立区分 ?? "");
            dCalc = (v.労保関係計算区分 ?? "") != (b.労保関係計算区分 ?? "");
            // Null codes are replaced by empty strings before the label lookup.
            dRosai = Opts.RosaiLabel(v.事業種類コード ?? string.Empty) != Opts.RosaiLabel(b.事業種類コード ?? string.Empty);
            dKoho = RouhoKohoCell(v) != RouhoKohoCell(b);
            dBaname = (v.事業場名称 ?? "") != (b.事業場名称 ?? "");
        }
        // The dirty class is always set on this path, so rows pending deletion get it too, with
        // the deleted class added on top.
        var sb = new List<string> { "jgyof-rouho-row-dirty" };
        if (row.IsPendingDelete) sb.Add("jgyof-rouho-row-deleted");
        if (extinct) sb.Add("jgyof-rouho-row-extinct");
        if (dCode) sb.Add("jgyof-rouho-d-code");
        if (dName) sb.Add("jgyof-rouho-d-name");
        if (dBa) sb.Add("jgyof-rouho-d-ba");
        if (dNo) sb.Add("jgyof-rouho-d-no");
        if (dTekiyo) sb.Add("jgyof-rouho-d-tekiyo");
        if (dDate) sb.Add("jgyof-rouho-d-date");
        if (dEnd) sb.Add("jgyof-rouho-d-end");
        if (dSeiritsu) sb.Add("jgyof-rouho-d-seiritsu");
        if (dCalc) sb.Add("jgyof-rouho-d-calc");
        if (dRosai) sb.Add("jgyof-rouho-d-rosai");
        if (dKoho) sb.Add("jgyof-rouho-d-koho");
        if (dBaname) sb.Add("jgyof-rouho-d-baname");
        return string.Join(" ", sb);
    }

    /// <summary>
    /// 雇保区分セルの表示値。値「0」は空白にする。
    /// </summary>
    private string RouhoKohoCell(OfficeRouhoEntry e) =>
        e.雇保区分 == "0"
            ? string.Empty
            : Opts.KoyoJigyoLabel(e.雇保区分 ?? string.Empty);

    /// <summary>グリッドに表示しない項目も含めて元値と等しいかを比較する。</summary>
    private static bool RouhoEntryEqual(OfficeRouhoEntry a, OfficeRouhoEntry b)
    {
        // Null and empty strings compare equal throughout, while SEQ and date fields are compared
        // with ==. RouhoRowDirty relies on this comparison alone, so a field not listed here never
        // marks a row dirty.
        return (a.事業所労保コード ?? "") == (b.事業所労保コード ?? "")
            && (a.労働保険名称 ?? "") == (b.労働保険名称 ?? "")
            && a.事業場SEQ == b.事業場SEQ
            && (a.労保番号1 ?? "") == (b.労保番号1 ?? "")
            && (a.労保番号2 ?? "") == (b.労保番号2 ?? "")
            && (a.労保番号3 ?? "") == (b.労保番号3 ?? "")
            && (a.労保番号4 ?? "") == (b.労保番号4 ?? "")
            && (a.労保枝番号 ?? "") == (b.労保枝番号 ?? "")
            && (a.労保末尾番号 ?? "") == (b.労保末尾番号 ?? "")
            && (a.労保関係成立区分 ?? "") == (b.労保関係成立区分 ?? "")
            && a.労保関係成立年月日 == b.労保関係成立年月日
            && (a.労保関係適用区分 ?? "") == (b.労保関係適用区分 ?? "")
            && (a.労保関係計算区分 ?? "") == (b.労保関係計算区分 ?? "")
            && a.労保関係消滅年月日 == b.労保関係消滅年月日
            && (a.労保関係消滅理由 ?? "") == (b.労保関係消滅理由 ?? "")
            && (a.労保保険料支払区分 ?? "") == (b.労保保険料支払区分 ?? "")
            && (a.労保担当者氏名 ?? "") == (b.労保担当者氏名 ?? "")
            && a.事務組合SEQ == b.事務組合SEQ
            && a.取引銀行SEQ == b.取引銀行SEQ
            && a.事務組合銀行SEQ == b.事務組合銀行SEQ
            && (a.監督署コード ?? "") == (b.監督署コード ?? "")
            && (a.事業概要 ?? "") == (b.事業概要 ?? "")
            && (a.事業種類コード ?? "") == (b.事業種類コード ?? "")
            && (a.事業種類細目コード ?? "") == (b.事業種類細目コード ?? "")
            && (a.雇保事業所番号1 ?? "") == (b.雇保事業所番号1 ?? "")
            && (a.雇保事業所番号2 ?? "") == (b.雇保事業所番号2 ?? "")
            && (a.雇保事業所番号3 ?? "") == (b.雇保事業所番号3 ?? "")
            && (a.雇保区分 ?? "") == (b.雇保区分 ?? "")
            && (a.安定所コード ?? "") == (b.安定所コード ?? "");
    }

    /// <summary>グリッドの 1 行。<see cref="Entry"/> を設定すると表示用に正規化した <see cref="Display"/> も更新する。</summary>
    private sealed class RouhoRow
    {
        private OfficeRouhoEntry _entry = new OfficeRouhoEntry();

        /// <summary>
        /// Stable identity that links a grid row to the modal's result. It does not change when the
        /// entry's code or SEQ changes.
        /// </summary>
        public int RowId { get; init; }

        /// <summary>
        /// Unset for rows added in this session; seeded rows take the saved SEQ.
        /// </summary>
        public GallenoRouhoSeq Seq { get; set; }

        public OfficeRouhoEntry Entry
        {
            get => _entry;
            set
            {
                // Display is recomputed only in this setter, so fields changed in place on the
                // Entry object are not reflected in Display. OnRouhoConfirmed assigns a whole
                // entry instead.
                _entry = value;
                Display = OfficeVisibilityNormalizer.NormalizeRouhoForDisplay(value);
            }
        }

        public bool IsPendingDelete { get; set; }

        /// <summary>
        /// Normalized copy used for filtering, conflict checks, extinct checks and baseline
        /// comparison. Entry is the value written back to Work.
        /// </summary>
        public OfficeRouhoEntry Display { get; private set; } = new OfficeRouhoEntry();
    }

    /// <summary>
    /// The values match the menu labels 含めない, 含める and のみ, and the log codes exclude, include and
    /// only.
    /// </summary>
    private enum RouhoExtinctFilter
    {
        Exclude = 0,
        Include = 1,
        Only = 2,
    }
}
