/*
 * Holds the page component's field state: an injected snackbar service, bulk-edit working rows
 * with per-row and per-cell error sets, lists of code strings, grid column and catalog data,
 * search and filter maps, and the current selection. Every collection starts empty rather than
 * null.
 */
using Microsoft.AspNetCore.Components;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.Components.ContextMenu;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

// 事業所マスタ（NSJ100）メインページ。
public partial class GallenoNsj100Page : ComponentBase, IAsyncDisposable
{
    [Inject] private ISnackbarService Snackbar { get; set; } = default!;

    // 一括編集用の一時入力コレクション。
    private List<OfficeDto> _bulkRows = new();
    /// <summary>
    /// Maps each GallenoSeq to a single OfficeDto, so a key appears at most once.
    /// </summary>
    private Dictionary<GallenoSeq, OfficeDto> _bulkOrig = new();
    private HashSet<GallenoSeq> _bulkErrorSeqs = new();
    /// <summary>
    /// Cell errors are stored as (seq, field) pairs. Tuples compare by value, so adding the same
    /// pair twice keeps one entry.
    /// </summary>
    private HashSet<(GallenoSeq seq, string field)> _bulkErrorCells = new();

    private List<string> _bizTypeCodes = new();
    private List<string> _prefCodes = new();
    private List<string> _kyCalcCodes = new();
    private List<string> _payInputCodes = new();
    private List<string> _nenchoCodes = new();
    private List<string> _incomeTaxCodes = new();
    private List<string> _deptUseCodes = new();
    private List<string> _kenpoCodes = new();
    private List<string> _konenCodes = new();
    private List<string> _nenkinCodes = new();
    private List<string> _specCodes = new();
    private List<string> _rosaiCodes = new();
    private IReadOnlyList<string> _columnOrder = [];
    private IReadOnlyList<SpreadCatalogItemDto> _catalog = [];
    private IReadOnlyList<NsGridColumn<OfficeDto>> _collectedColumns = [];

    private string? _searchText = "";
    /// <summary>
    /// Keyed by int, with each value a set of strings, so a repeated string under one key is stored
    /// once.
    /// </summary>
    private Dictionary<int, HashSet<string>> _closingDaysByOffice = new();
    private List<string> _closeOptions = new();
    private Dictionary<int, HashSet<string>> _calcClassByOffice = new();
    private List<string> _calcOptions = new();
    private bool _kenpoDateJapanese = true;
    private bool _konenDateJapanese = true;
    private List<OfficeDto> _allOffices = new();
    private IEnumerable<OfficeDto> _displayItems = [];
    private List<NsContextMenuItemData> _printMenuItems = [];
    /// <summary>
    /// Membership follows OfficeDto's equality, so an equal item cannot be held twice.
    /// </summary>
    private HashSet<OfficeDto> _selectedItems = new();
}
