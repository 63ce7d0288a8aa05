/*
 * Holds the state for the labor insurance single-entry dialog: injected services, parameters from
 * the parent, code lists for the selection inputs, one string field per form input, section open
 * flags, field errors and the unchanged-state snapshot. The fixed code lists and their static
 * label maps come from the same RouhoCodes dictionaries. The master-derived lists start empty.
 * This part declares only state and no methods.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Domain.GALLENO.Services.Location;
using Lanletro.Domain.GALLENO.Services.TransBank;
using Lanletro.Domain.GALLENO.Services.MasterCache;
using Lanletro.Shared.Components.Forms;
using Lanletro.Domain.GALLENO.Services.Syotei;
using Lanletro.Shared.Dirty;
using Lanletro.Shared.ValueObjects;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Navigation;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>
/// 労働保険 単票フォーム入力ダイアログのコードビハインド。
///
/// <para>論理コードフィールドは本クラスでは <see cref="string"/> で扱う。</para>
/// </summary>
public partial class GallenoRouhoEntryDialog : ComponentBase, IDirtyAware, IDisposable
{
    // ------------------------------------------------------------------
    // 入力パラメータ
    // ------------------------------------------------------------------

    /// <summary>
    /// ダイアログ表示時の想定言語初期値(既定: 日本語表示)。
    /// </summary>
    [Parameter] public bool InitialIsJapanese { get; set; } = true;

    /// <summary>
    /// Blazor assigns these injected services before the component's lifecycle methods run, so
    /// `null!` only silences the nullable warning and must not be read in the constructor or in
    /// field initializers.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private IDirtyTrackerRegistry DirtyRegistry { get; set; } = null!;
    [Inject] private ISnackbarService Snackbar { get; set; } = null!;
    [Inject] private IMessageBoxService MsgBox { get; set; } = null!;
    [Inject] private IAppSettingsService AppSettings { get; set; } = null!;
    [Inject] private ISubWindowService SubWindow { get; set; } = null!;

    [Inject] private IOfficeService OfficeService { get; set; } = null!;
    [Inject] private IStaticMasterCache MasterCache { get; set; } = null!;

    /// <summary>
    /// Every collection parameter defaults to an empty instance, so the dialog can enumerate it
    /// without a null check when the parent does not pass a value.
    /// </summary>
    [Parameter]
    public IReadOnlyList<LocationDto> ProvisionalLocations { get; set; }
        = Array.Empty<LocationDto>();

    [Parameter]
    public IReadOnlyList<OfficeCodeOption<JimuUnionSeq>> JimuUnionOptions { get; set; }
        = Array.Empty<OfficeCodeOption<JimuUnionSeq>>();

    [Parameter]
    public IReadOnlyList<LocationDto> ExistingLocations { get; set; }
        = Array.Empty<LocationDto>();

    [Parameter]
    public IReadOnlyList<TransBankDto> TransBanks { get; set; }
        = Array.Empty<TransBankDto>();

    /// <summary>
    /// Keyed by an int per entry, and the two delete sets below hold ints of the same kind.
    /// </summary>
    [Parameter]
    public IReadOnlyDictionary<int, LocationDto> ExistingLocationEdits { get; set; }
        = new Dictionary<int, LocationDto>();

    [Parameter]
    public IReadOnlyCollection<int> ExistingLocationDeletes { get; set; }
        = Array.Empty<int>();

    [Parameter]
    public IReadOnlyCollection<int> ProvisionalLocationDeletes { get; set; }
        = Array.Empty<int>();

    [Parameter]
    public IReadOnlyCollection<string> LocationDuplicateCodes { get; set; }
        = Array.Empty<string>();

    // ------------------------------------------------------------------
    // リスト選択コード
    // RouhoCodes.Seiritsu 等の Dictionary<code,label> のキー集合を
    // そのまま _xxxCodes に使う。保存用の小文字列とラベルの対応は
    // Dictionary 側で保たれる。
    // ------------------------------------------------------------------
    private readonly List<string> _seiritsuCodes
        = RouhoCodes.Seiritsu.Keys.ToList();
    /// <summary>
    /// Each list is copied with ToList from its dictionary's keys when the instance is created. The
    /// matching static map further down points at the same dictionary, so every code in these lists
    /// has a label there.
    /// </summary>
    private readonly List<string> _tekiyoCodes
        = RouhoCodes.Tekiyo.Keys.ToList();
    private readonly List<string> _calcCodes
        = RouhoCodes.Calc.Keys.ToList();
    private readonly List<string> _payCodes
        = RouhoCodes.Pay.Keys.ToList();
    private readonly List<string> _syometsuReaCodes
        = RouhoCodes.SyometsuReason.Keys.ToList();

    // ------------------------------------------------------------------
    // マスタ由来リスト(初期値は空)。
    // ------------------------------------------------------------------
    private List<string> _kohoCodes = new();

    /// <summary>
    /// `_rosaiLabel` starts as the identity function, so until it is replaced each code is shown as
    /// its own label. For example, "12" displays as "12".
    /// </summary>
    private List<string> _rosaiCodes = new();
    private Func<string, string> _rosaiLabel = c => c;

    /// <summary>
    /// Like the other master-derived code lists and maps, these start empty, so a selection built
    /// from them offers no choices until they are filled.
    /// </summary>
    private List<string> _jigyobaCodes = new();
    private Dictionary<string, string> _jigyobaMap = new();

    private List<string> _transBankCodes = new();
    private Dictionary<string, string> _transBankMap = new();

    private List<string> _jimuUnionCodes = new();
    private Dictionary<string, string> _jimuUnionMap = new();
    /// <summary>
    /// A separate instance field from the `JimuUnionOptions` parameter, so the parameter value
    /// itself is left as it was passed in.
    /// </summary>
    private IReadOnlyList<OfficeCodeOption<JimuUnionSeq>> _jimuUnionOpts
        = Array.Empty<OfficeCodeOption<JimuUnionSeq>>();

    private List<JimuUnionRohoNumber> _jimuRoho = new();

    private List<string> _jimuBankCodes = new();
    private Dictionary<string, string> _jimuBankMap = new();

    private IReadOnlyList<LocationDto> _existingLocations
        = Array.Empty<LocationDto>();

    /// <summary>
    /// These static fields share one reference to each RouhoCodes dictionary across all dialog
    /// instances, unlike the per-instance code lists above.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> _seiritsuMap
        = RouhoCodes.Seiritsu;
    private static readonly IReadOnlyDictionary<string, string> _tekiyoMap
        = RouhoCodes.Tekiyo;
    private static readonly IReadOnlyDictionary<string, string> _calcMap
        = RouhoCodes.Calc;
    private static readonly IReadOnlyDictionary<string, string> _payMap
        = RouhoCodes.Pay;
    private static readonly IReadOnlyDictionary<string, string> _syometsuReaMap
        = RouhoCodes.SyometsuReason;

    // ------------------------------------------------------------------
    // 編集状態
    // ------------------------------------------------------------------

    /// <summary>成立・消滅年月日を和暦表示にするか。初期値は和暦=On。</summary>
    private bool _jpSeiritsu = true;
    private bool _jpSyometsu = true;

    /// <summary>
    /// Most inputs start as empty strings. `_seiritsu`, `_tekiyo`, `_calc` and `_jigyobaSeq`
    /// instead start at preset constants, so a fresh form already has these four selections made.
    /// </summary>
    private string _code = "";
    private string _name = "";
    private string _seiritsu = SeiritsuIndividual;
    private string _tekiyo = TekiyoBoth;
    private string _calc = RouhoCodes.CalcWageTotal;
    private string _jigyobaSeq = HonshaKey;
    private string _no1 = "";
    private string _no2 = "";
    private string _no3 = "";
    private string _no4 = "";
    private string _matsubi = "";
    private string _eda = "";
    private string _jimuUnionSeq = "";
    private string _pay = "";
    private string _torihikiSeq = "";
    private string _jimuBankSeq = "";
    private string _syometsuRea = "";
    private string _tanto = "";
    private string _kantokuCode = "";
    private string _gaiyo = "";
    private string _rosaiCode = "";
    private string _saimoku = "";
    private string _koho1 = "";
    private string _koho2 = "";
    private string _koho3 = "";
    private string _kohoKbn = "";
    private string _anteijoCode = "";

    /// <summary>
    /// `_activeAnchor` starts at "Basic", which matches `_expBasic`, the first of the section flags
    /// below.
    /// </summary>
    private bool _honshaSynthetic = true;
    private string _activeAnchor = "Basic";

    // ------------------------------------------------------------------
    // チップ開閉
    // ------------------------------------------------------------------
    private bool _expBasic = true;
    private bool _expRosai = true;
    private bool _expKoyo = true;

    // ------------------------------------------------------------------
    // エラー状態
    // ------------------------------------------------------------------
    private readonly FieldErrorState<RouhoEntryField> _fieldErrors = new();

    // ------------------------------------------------------------------
    // Dirty 判定用のベースライン
    // ------------------------------------------------------------------
    /// <summary>
    /// 「未変更ベースライン」として保持するスナップショット。
    /// </summary>
    private string _baseSnapshot = "";
}
