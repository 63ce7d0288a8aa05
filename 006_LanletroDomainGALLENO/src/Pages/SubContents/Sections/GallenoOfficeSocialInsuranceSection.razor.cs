/*
 * Code-behind for a Blazor component that renders the health insurance and employees' pension rows
 * of an office detail form. It edits the parent-owned Work object in place and derives display
 * flags from Opts.VisibilityFor(Work). It reports the four "Japan" checkboxes and the pension
 * office search click back to the parent through callbacks. Change handlers keep linked fields in
 * step: the insurer type can seed the branch code, the rounding type renormalizes the round-up
 * amount, and one apply date can fill the other. Wrapper properties convert stored strings
 * (8-digit dates, "1"/"0" flags, numeric text) to and from the types the inputs bind to.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lanletro.Domain.GALLENO.Fields;
using Lanletro.Domain.GALLENO.Messages;
using Lanletro.Domain.GALLENO.Services.MasterCache;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Messages;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Pages.SubContents.Sections;

/// <summary>
/// 事業所詳細の「社会保険」セクション — 健康保険 と 厚生年金 のフォーム行。
/// 段組は <NsFormRow> に揃える。
/// </summary>
public partial class GallenoOfficeSocialInsuranceSection
{
    private const string HelpPage = "NSJ100";
    private const string SubSectionStyle = "margin-top:0.5rem; font-weight:600; color:#616161;";

    [Inject] private IStaticMasterCache MasterCache { get; set; } = null!;

    /// <summary>事業所情報 Work（親所有の編集中状態）。</summary>
    [Parameter, EditorRequired] public OfficeDetailWork Work { get; set; } = new();
    /// <summary>選択肢 provider（親で実体化して供給）。</summary>
    [Parameter, EditorRequired] public OfficeDetailOptions Opts { get; set; } = new();

    /// <summary>フィールド別エラー状態（親がオーケストレーション＋表示を所有）。</summary>
    [Parameter, EditorRequired] public FieldErrorState<OfficeDetailField> FieldErrors { get; set; } = new();

    /// <summary>「日本」チェック（健康保険）。</summary>
    [Parameter] public bool JpKenpo { get; set; }
    [Parameter] public EventCallback<bool> JpKenpoChanged { get; set; }

    /// <summary>「日本」チェック（健保組合）。</summary>
    [Parameter] public bool JpKenkumi { get; set; }
    [Parameter] public EventCallback<bool> JpKenkumiChanged { get; set; }

    /// <summary>「日本」チェック（厚生年金）。</summary>
    [Parameter] public bool JpKonen { get; set; }
    [Parameter] public EventCallback<bool> JpKonenChanged { get; set; }

    /// <summary>「日本」チェック（厚生年金基金）。</summary>
    [Parameter] public bool JpKikin { get; set; }
    [Parameter] public EventCallback<bool> JpKikinChanged { get; set; }

    /// <summary>
    /// These wrappers read the parent's parameter and, on set, only raise the Changed callback
    /// without awaiting it, so the checkbox shows the new state once the parent passes the updated
    /// parameter back.
    /// </summary>
    private bool _jpKenpo
    {
        get => JpKenpo;
        set => JpKenpoChanged.InvokeAsync(value);
    }
    private bool _jpKenkumi
    {
        get => JpKenkumi;
        set => JpKenkumiChanged.InvokeAsync(value);
    }
    private bool _jpKonen
    {
        get => JpKonen;
        set => JpKonenChanged.InvokeAsync(value);
    }
    private bool _jpKikin
    {
        get => JpKikin;
        set => JpKikinChanged.InvokeAsync(value);
    }

    /// <summary>管轄年金事務所の「検索」をクリックされた（親が年金事務所検索ダイアログ起動）。</summary>
    [Parameter] public EventCallback OnOpenPensionOfficeSearch { get; set; }

    private Task OpenPensionOfficeSearch() => OnOpenPensionOfficeSearch.InvokeAsync();

    /// <summary>
    /// Vis is rebuilt from Work on every access, so each flag below reflects the current edits
    /// rather than a cached snapshot.
    /// </summary>
    private OfficeVisibilitySource Vis => Opts.VisibilityFor(Work);
    private bool KenpoApplied => OfficeVisibility.KenpoApplied(Vis);
    private bool KonenApplied => OfficeVisibility.KonenApplied(Vis);
    private bool IsKenpoKumiai => OfficeVisibility.IsKenpoKumiai(Vis);
    private bool IsKenpoKyokai => OfficeVisibility.IsKenpoKyokai(Vis);
    private bool IsKenpoKyokaiKei => OfficeVisibility.IsKenpoKyokaiKei(Vis);
    private bool IsKonenKikin => OfficeVisibility.IsKonenKikin(Vis);

    // 健康保険 適用区分の選択肢
    private List<string> KenpoTekiyoItems =>
        KenpoTekiyoChoices.Offer(Opts.KenpoTekiyoCodes, Work.Syaho.健保_保険者区分);

    private void OnKenpoTekiyoChanged(string value)
    {
        // The assignment comes before the IsKenpoKyokai check because Vis is read fresh from Work,
        // so the check sees the state after the change.
        Work.Syaho.健保_保険者区分 = value;
        // 協会けんぽへ切り替えたら 協会支部コード を事業所の 都道府県コード で初期化。
        if (IsKenpoKyokai)
        {
            Work.Syaho.健保_協会支部コード = Work.Basic.都道府県コード;
        }
    }

    private bool ShowSyahoInfo => OfficeVisibility.ShowSyahoInfo(Vis);

    /// <summary>
    /// A null code is looked up as an empty string.
    /// </summary>
    private string RoundSiteiLabel(string code) => Opts.HasuSiteiLabel(code ?? string.Empty);

    // 端数処理が指定切上のとき 切上額 を表示する

    private bool HasuKenkoSitei => OfficeVisibility.HasuKenkoSitei(Vis);
    private bool HasuKonenSitei => OfficeVisibility.HasuKonenSitei(Vis);
    private bool HasuKenkoSiteiKiriage => OfficeVisibility.HasuKenkoSiteiKiriage(Vis);
    private bool HasuKonenSiteiKiriage => OfficeVisibility.HasuKonenSiteiKiriage(Vis);

    private void OnKenkoRoundSiteiChanged(string value)
    {
        Work.Setting.社保_健保_端数処理区分 = value;
        // The normalizer gets the new type, the current round-up amount and the label lookup, and
        // its result replaces the stored amount.
        Work.Setting.社保_健保_切上額 = OfficeRoundNormalizer.RoundUpSenOnSiteiChanged(value, Work.Setting.社保_健保_切上額, RoundSiteiLabel);
    }

    private void OnKonenRoundSiteiChanged(string value)
    {
        Work.Setting.社保_厚年_端数処理区分 = value;
        Work.Setting.社保_厚年_切上額 = OfficeRoundNormalizer.RoundUpSenOnSiteiChanged(value, Work.Setting.社保_厚年_切上額, RoundSiteiLabel);
    }

    private void OnKenkoRoundUpSenChanged(decimal? value)
    {
        // The decimal is cast to int, which truncates, so 12.9 is stored as 12; null clears the
        // amount. The field's error is cleared so a stale message does not remain after the edit.
        Work.Setting.社保_健保_切上額 = value.HasValue ? (int)value.Value : null;
        FieldErrors.Clear(OfficeDetailField.RoundUpSenKenpo);
    }

    private void OnKonenRoundUpSenChanged(decimal? value)
    {
        Work.Setting.社保_厚年_切上額 = value.HasValue ? (int)value.Value : null;
        FieldErrors.Clear(OfficeDetailField.RoundUpSenKonen);
    }

    // ---- 年月日（8桁文字列 ⇔ DateTime?）----

    private DateTime? 健保適用年月日
    {
        // Dates are stored as 8-digit strings; the getter parses them for the date picker and the
        // setter formats the picked value back.
        get => OfficeDateBridge.Parse8(Work.Syaho.健保_適用年月日);
        set => Work.Syaho.健保_適用年月日 = OfficeDateBridge.Format8(value);
    }

    private DateTime? 厚年適用年月日
    {
        get => OfficeDateBridge.Parse8(Work.Syaho.厚年_適用年月日);
        set => Work.Syaho.厚年_適用年月日 = OfficeDateBridge.Format8(value);
    }

    private DateTime? 健組編入年月日
    {
        get => OfficeDateBridge.Parse8(Work.Syaho.健組_編入年月日);
        set => Work.Syaho.健組_編入年月日 = OfficeDateBridge.Format8(value);
    }

    private DateTime? 基金加入年月日
    {
        get => OfficeDateBridge.Parse8(Work.Syaho.基金_加入年月日);
        set => Work.Syaho.基金_加入年月日 = OfficeDateBridge.Format8(value);
    }


    /// <summary>
    /// The health insurance date is copied to the pension date only when a date was entered,
    /// pension insurance applies and the pension date is still empty. Clearing the date never
    /// copies, and an existing pension date is never overwritten.
    /// </summary>
    private void OnKenpoApplyDateChanged(DateTime? value)
    {
        健保適用年月日 = value;
        if (CanCopyApplyDate(value, KonenApplied, 厚年適用年月日))
        {
            厚年適用年月日 = value;
        }
    }

    /// <summary>
    /// Mirrors the health insurance handler with the roles swapped.
    /// </summary>
    private void OnKonenApplyDateChanged(DateTime? value)
    {
        厚年適用年月日 = value;
        if (CanCopyApplyDate(value, KenpoApplied, 健保適用年月日))
        {
            健保適用年月日 = value;
        }
    }

    private static bool CanCopyApplyDate(DateTime? value, bool targetApplied, DateTime? targetValue)
        => value.HasValue && targetApplied && !targetValue.HasValue;

    private string 健保組合SEQ
    {
        // An unset sequence shows as empty text; on set, empty or non-numeric text becomes 0
        // before FromRaw.
        get => Work.Syaho.健保組合SEQ.IsUnset() ? "" : Work.Syaho.健保組合SEQ.ToString();
        set => Work.Syaho.健保組合SEQ = KenpoUnionSeq.FromRaw(int.TryParse(value, out var n) ? n : 0);
    }

    private string 基金団体SEQ
    {
        get => Work.Syaho.基金_団体SEQ.IsUnset() ? "" : Work.Syaho.基金_団体SEQ.ToString();
        set => Work.Syaho.基金_団体SEQ = KikinOrgSeq.FromRaw(int.TryParse(value, out var n) ? n : 0);
    }

    private decimal? 健組事業所番号
    {
        // Empty or non-numeric text reads as null; the setter writes "F0", with no decimal places,
        // so 123 is stored as "123", and null stores null.
        get => decimal.TryParse(Work.Syaho.健組_社会保険事業所番号, out var n) ? n : null;
        set => Work.Syaho.健組_社会保険事業所番号 = value?.ToString("F0");
    }

    private decimal? 基金事業所番号
    {
        get => decimal.TryParse(Work.Syaho.基金_事業所番号, out var n) ? n : null;
        set => Work.Syaho.基金_事業所番号 = value?.ToString("F0");
    }

    private decimal? 健保事業所番号
    {
        get => decimal.TryParse(Work.Syaho.健保_社会保険事業所番号, out var n) ? n : null;
        set => Work.Syaho.健保_社会保険事業所番号 = value?.ToString("F0");
    }

    // 健保番号を自動で振る（"1"=振る / "0"=振らない）

    private bool 健保番号自動採番
    {
        // Only "1" reads as true, so null, "0" or any other text shows unchecked; writing always
        // stores "1" or "0".
        get => Work.Syaho.健保_自動採番 == "1";
        set => Work.Syaho.健保_自動採番 = value ? "1" : "0";
    }

    private bool 特定適用該当
    {
        // Uses the same "1"/"0" flag encoding as the automatic numbering checkbox.
        get => Work.Syaho.特定適用事業所区分 == "1";
        set => Work.Syaho.特定適用事業所区分 = value ? "1" : "0";
    }
}
