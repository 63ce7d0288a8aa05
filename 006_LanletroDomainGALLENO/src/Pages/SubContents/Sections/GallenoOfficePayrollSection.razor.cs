/*
 * Renders the payroll-settings part of an office record form by hand-building a Blazor render
 * tree. Each dropdown, checkbox and code picker reads from and writes straight into the
 * parent-owned Work.Setting object, so edits become visible to the parent without any copy step.
 * Option lists and label functions come from Opts. Field errors come from the shared FieldErrors
 * state. The related-settings buttons and the tax office search icon only raise callbacks, and the
 * parent decides what to do with them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lanletro.Domain.GALLENO.Fields;
using Lanletro.Domain.GALLENO.Services.MasterCache;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Messages;

namespace Lanletro.Domain.GALLENO.Pages.SubContents.Sections;

/// <summary>事業所登録画面の「①賃金管理設定」セクション。
/// 給与計算有無 / 賃金入力 / 給与現金支払初期設定 / 関連設定登録 / 年末調整 /
/// 所得税計算方法 / 管轄税務署の各行と、その区切りバー。
/// 共有状態（Work.Setting 等）は親から受け取る。</summary>
public class GallenoOfficePayrollSection : ComponentBase
{
	// 各行のヘルプボタンが参照するヘルプページ。
	private const string HelpPage = "NSJ100";

	/// <summary>①賃金管理設定セクションの小見出し（「賃金管理設定」「源泉徴収」）のスタイル。</summary>
	private const string SubSectionStyle = "margin-top:0.5rem; font-weight:600; color:#616161;";

	// ----- 状態注入（親からパラメータで受け取る） -----
	[Parameter] [EditorRequired] public OfficeDetailWork Work { get; set; } = new();
	/// <summary>
	/// The new() defaults keep Work, Opts and FieldErrors non-null before the parent supplies them.
	/// The render code dereferences all three without checks.
	/// </summary>
	[Parameter] [EditorRequired] public OfficeDetailOptions Opts { get; set; } = new();
	[Parameter] [EditorRequired] public FieldErrorState<OfficeDetailField> FieldErrors { get; set; } = new();
	/// <summary>新規登録画面か（関連設定登録の各ボタンは新規登録中は無効にする）。</summary>
	[Parameter] public bool IsNew { get; set; }

	/// <summary>関連設定登録の各ボタン（体系グループ / 職位コード / 資格コード / 住居コード）
	/// 押下時に親へ、押されたボタンを指す語を伝える。</summary>
	[Parameter] public EventCallback<string> OnOpenGiveSetting { get; set; }

	/// <summary>管轄税務署欄の虫眼鏡が押下されたら親へ伝える。</summary>
	[Parameter] public EventCallback OnOpenTaxOfficeSearch { get; set; }

	/// <summary>管轄税務署欄の虫眼鏡（税務署検索）が押下されたら親へ伝える。</summary>
	private Task OpenTaxOfficeSearch() => OnOpenTaxOfficeSearch.InvokeAsync();

	/// <summary>表示区分に応じて「賃金入力」行の表示を変える。</summary>
	private bool WageInputShown => OfficeVisibility.WageInputShown(Opts.VisibilityFor(Work));

	/// <summary>静的マスタキャッシュ（税務署コード→名称の解決に使う）。</summary>
	[Inject] private IStaticMasterCache MasterCache { get; set; } = null!;

	/// <summary>給与現金支払初期設定（"0"/"1" を bool で扱う）。</summary>
	private bool 給与現金支払初期設定
	{
		// Only the exact string "1" reads as true, so "0", null or any other code shows an
		// unchecked box.
		get => Work.Setting.給与現金支払初期値設定区分 == "1";
		// The setter writes only "1" or "0", so once the box is toggled, a null or unexpected code
		// is replaced by "0".
		set => Work.Setting.給与現金支払初期値設定区分 = value ? "1" : "0";
	}

	/// <summary>
	/// Sequence numbers are fixed literals, even inside the if block for the wage-input row.
	/// Because of this, the diff lines up rows the same way whether that row is present or absent.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "style", "display:flex; flex-direction:column; gap:0.5rem; padding:0.25rem 0 0.75rem 0;");

		// The region gives AddSubSectionTitle its own sequence scope, so the helper can number
		// from 0 without colliding with the outer numbers. The second title at 169 relies on the
		// same mechanism.
		builder.OpenRegion(2);
		AddSubSectionTitle(builder, "賃金管理設定");
		builder.CloseRegion();

		// 給与計算
		builder.OpenComponent<NsFormRow>(3);
		builder.AddComponentParameter(4, "Label", "給与計算\u3000");
		// Each ChildContent fragment gets its own builder, so numbering inside it restarts at 0.
		builder.AddAttribute(5, "ChildContent", (RenderFragment)(row =>
		{
			row.OpenComponent<NsDropDown<string>>(0);
			row.AddComponentParameter(1, "Items", Opts.KyCalcCodes);
			row.AddComponentParameter(2, "ToLabel", Opts.KyCalcLabel);
			row.AddComponentParameter(3, "Width", "10rem");
			row.AddComponentParameter(4, "Value", Work.Setting.給与計算有無);
			row.AddComponentParameter(5, "ValueChanged",
				EventCallback.Factory.Create<string>(this, value => Work.Setting.給与計算有無 = value));
			row.CloseComponent();
		}));
		builder.CloseComponent();

		// 賃金入力
		if (WageInputShown)
		{
			builder.OpenComponent<NsFormRow>(6);
			builder.AddComponentParameter(7, "Label", "賃金入力\u3000");
			builder.AddComponentParameter(8, "HelpKey", "各種設定_賃金入力");
			builder.AddComponentParameter(9, "HelpPage", HelpPage);
			builder.AddComponentParameter(10, "HelpPlacement", NsHelpPlacement.Label);
			builder.AddAttribute(11, "ChildContent", (RenderFragment)(row =>
			{
				row.OpenComponent<NsDropDown<string>>(0);
				row.AddComponentParameter(1, "Items", Opts.PayInputCodes);
				row.AddComponentParameter(2, "ToLabel", Opts.PayInputLabel);
				row.AddComponentParameter(3, "Width", "20em");
				// Clearable lets the user empty the wage-input field, unlike the other dropdowns
				// in this section.
				row.AddComponentParameter(4, "Clearable", true);
				row.AddComponentParameter(5, "Value", Work.Setting.賃金入力方法区分);
				row.AddComponentParameter(6, "ValueChanged",
					EventCallback.Factory.Create<string>(this, value => Work.Setting.賃金入力方法区分 = value));
				row.CloseComponent();
			}));
			builder.CloseComponent();
		}

		// 給与現金支払初期設定
		builder.OpenComponent<NsFormRow>(12);
		builder.AddComponentParameter(13, "Label", "給与現金支払初期設定\u3000");
		builder.AddAttribute(14, "ChildContent", (RenderFragment)(row =>
		{
			row.OpenComponent<MudCheckBox<bool>>(0);
			row.AddComponentParameter(1, "Dense", true);
			row.AddComponentParameter(2, "Label", "個人新規登録時、給与支払『現金』を標準とする（給与事業所）");
			row.AddComponentParameter(3, "Value", 給与現金支払初期設定);
			row.AddComponentParameter(4, "ValueChanged",
				EventCallback.Factory.Create<bool>(this, value => 給与現金支払初期設定 = value));
			row.CloseComponent();
		}));
		builder.CloseComponent();

		// 関連設定登録（保存前は無効。ツールチップは新規登録中だけ出す）
		builder.OpenComponent<NsFormRow>(15);
		builder.AddComponentParameter(16, "Label", "関連設定登録");
		builder.AddComponentParameter(17, "LabelSubText", "※各ボタンをクリックすると別ページに移動します。");
		builder.AddComponentParameter(18, "HelpKey", "各種設定_関連設定登録");
		builder.AddComponentParameter(19, "HelpPage", HelpPage);
		builder.AddComponentParameter(20, "HelpPlacement", NsHelpPlacement.Label);
		builder.AddAttribute(21, "ChildContent", (RenderFragment)(row =>
		{
			row.OpenComponent<MudTooltip>(0);
			row.AddComponentParameter(1, "Text", "事業所マスタを保存後に利用可能");
			// The tooltip's Disabled flag is the inverse of the buttons' Disabled flag (see
			// AddGiveSettingButton). For a new record the buttons are disabled and the tooltip
			// explains why; for a saved record the buttons work and the tooltip stays hidden.
			row.AddComponentParameter(2, "Disabled", !IsNew);
			row.AddComponentParameter(3, "Placement", Placement.Top);
			row.AddComponentParameter(4, "Arrow", true);
			row.AddAttribute(5, "ChildContent", (RenderFragment)(tip =>
			{
				tip.OpenElement(0, "div");
				tip.AddAttribute(1, "class", "jgyof-related-wrap");
				tip.AddAttribute(2, "style", "display:flex; flex-wrap:wrap; gap:0.5rem;");

				// Every AddGiveSettingButton call reuses sequence numbers 0–7. Wrapping each call
				// in its own region keeps the four buttons distinct during diffing.
				tip.OpenRegion(3);
				AddGiveSettingButton(tip, "体系グループ", "SystemGroup");
				tip.CloseRegion();

				tip.OpenRegion(4);
				AddGiveSettingButton(tip, "職位コード", "JobPost");
				tip.CloseRegion();

				tip.OpenRegion(5);
				AddGiveSettingButton(tip, "資格コード", "Qualification");
				tip.CloseRegion();

				tip.OpenRegion(6);
				AddGiveSettingButton(tip, "住居コード", "Housing");
				tip.CloseRegion();

				tip.CloseElement();
			}));
			row.CloseComponent();
		}));
		builder.CloseComponent();

		// The bar splits the wage-management rows above from the withholding rows below.
		builder.OpenComponent<NsHorizontalBar>(22);
		builder.AddComponentParameter(23, "TopMargin", "0.5rem");
		builder.AddComponentParameter(24, "BottomMargin", "0.5rem");
		builder.AddComponentParameter(25, "HasSideMargin", false);
		builder.CloseComponent();

		builder.OpenRegion(26);
		AddSubSectionTitle(builder, "源泉徴収");
		builder.CloseRegion();

		// 年末調整
		builder.OpenComponent<NsFormRow>(27);
		builder.AddComponentParameter(28, "Label", "年末調整\u3000");
		builder.AddAttribute(29, "ChildContent", (RenderFragment)(row =>
		{
			row.OpenComponent<NsDropDown<string>>(0);
			row.AddComponentParameter(1, "Items", Opts.NenchoCodes);
			row.AddComponentParameter(2, "ToLabel", Opts.NenchoLabel);
			row.AddComponentParameter(3, "Width", "10rem");
			row.AddComponentParameter(4, "Value", Work.Setting.所得税_年末調整有無);
			row.AddComponentParameter(5, "ValueChanged",
				EventCallback.Factory.Create<string>(this, value => Work.Setting.所得税_年末調整有無 = value));
			row.CloseComponent();
		}));
		builder.CloseComponent();

		// 計算方法
		builder.OpenComponent<NsFormRow>(30);
		builder.AddComponentParameter(31, "Label", "計算方法\u3000");
		builder.AddComponentParameter(32, "HelpKey", "各種設定_源泉徴収計算方法");
		builder.AddComponentParameter(33, "HelpPage", HelpPage);
		builder.AddComponentParameter(34, "HelpPlacement", NsHelpPlacement.Label);
		builder.AddAttribute(35, "ChildContent", (RenderFragment)(row =>
		{
			row.OpenComponent<NsDropDown<string>>(0);
			row.AddComponentParameter(1, "Items", Opts.IncomeTaxCodes);
			row.AddComponentParameter(2, "ToLabel", Opts.IncomeTaxLabel);
			row.AddComponentParameter(3, "Width", "14rem");
			row.AddComponentParameter(4, "Value", Work.Setting.所得税_計算区分);
			row.AddComponentParameter(5, "ValueChanged",
				EventCallback.Factory.Create<string>(this, value => Work.Setting.所得税_計算区分 = value));
			row.CloseComponent();
		}));
		builder.CloseComponent();

		// 管轄税務署
		builder.OpenComponent<NsFormRow>(36);
		builder.AddComponentParameter(37, "Label", "管轄税務署\u3000");
		builder.AddAttribute(38, "ChildContent", (RenderFragment)(row =>
		{
			// display:contents lets the span carry the data-ns-field marker for this field without
			// adding a layout box around the picker.
			row.OpenElement(0, "span");
			row.AddAttribute(1, "data-ns-field", "TaxOffice");
			row.AddAttribute(2, "style", "display:contents");
			row.OpenComponent<NsCodeNamePickerBox>(3);
			row.AddComponentParameter(4, "NameOf",
				new Func<string, string?>(code => MasterCache.TaxMap.TryGetValue(code, out var name) ? name : null));
			// The 5-digit tooltip and CodeMaxLength 5 describe the same limit, so the two values
			// must be changed together.
			row.AddComponentParameter(5, "CodeTooltip", UiText.DigitsTip(5));
			row.AddComponentParameter(6, "ShowNameTooltip", true);
			row.AddComponentParameter(7, "CodeMaxLength", 5);
			row.AddComponentParameter(8, "NoMatchErrorText", MsgText.NotExists("管轄税務署コード"));
			// Only errors recorded under OfficeDetailField.TaxOffice appear here, and
			// CollapseErrors is passed so they are shown collapsed.
			row.AddComponentParameter(9, "CustomErrorTexts", FieldErrors.Errors(OfficeDetailField.TaxOffice));
			row.AddComponentParameter(10, "CollapseErrors", true);
			row.AddComponentParameter(11, "NameWidth", "6.5rem");
			// The search icon does nothing locally; it forwards to the parent through
			// OpenTaxOfficeSearch.
			row.AddComponentParameter(12, "OnSearch", EventCallback.Factory.Create(this, OpenTaxOfficeSearch));
			row.AddComponentParameter(13, "Value", Work.Setting.所得税_税務署コード);
			row.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
			{
				// The new code is stored before the errors are cleared. Errors recorded against
				// the earlier code therefore disappear as soon as the user edits the field.
				Work.Setting.所得税_税務署コード = value;
				FieldErrors.Clear(OfficeDetailField.TaxOffice);
			}));
			row.CloseComponent();
			row.CloseElement();
		}));
		builder.CloseComponent();

		builder.CloseElement();
	}

	/// <summary>小見出しを 1 つ描く。</summary>
	private static void AddSubSectionTitle(RenderTreeBuilder builder, string text)
	{
		builder.OpenComponent<MudText>(0);
		builder.AddComponentParameter(1, "Typo", Typo.subtitle2);
		builder.AddComponentParameter(2, "Style", SubSectionStyle);
		// The title text is passed as child content instead of a parameter, so MudText renders it
		// inside its own element.
		builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
		builder.CloseComponent();
	}

	/// <summary>関連設定登録のボタンを 1 つ描く。押下時は target を親へ伝える。</summary>
	private void AddGiveSettingButton(RenderTreeBuilder builder, string text, string target)
	{
		builder.OpenComponent<NsButton>(0);
		builder.AddComponentParameter(1, "Text", text);
		builder.AddComponentParameter(2, "Variant", Variant.Outlined);
		builder.AddComponentParameter(3, "Color", Color.Default);
		builder.AddComponentParameter(4, "Class", "ns-enter-nav-skip");
		// Buttons are disabled while IsNew is true, matching the tooltip condition at 132.
		builder.AddComponentParameter(5, "Disabled", IsNew);
		builder.AddComponentParameter(6, "ButtonType", ButtonType.Button);
		builder.AddComponentParameter(7, "OnClick",
			EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpenGiveSetting.InvokeAsync(target)));
		builder.CloseComponent();
	}
}
