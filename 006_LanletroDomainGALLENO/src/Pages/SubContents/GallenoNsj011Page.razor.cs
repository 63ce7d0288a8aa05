/*
 * Supplies the housing-specific pieces of a master-list page built on GallenoMasterListPageBase.
 * These cover reading and setting a row's SEQ and code, cloning, canonicalizing and copying rows,
 * loading an office's rows, and sending batches of creates, updates and deletes through
 * IHousingService. The rendered grid calls back here for new-row defaults, signatures and
 * validation. Excel import runs in two steps: OpenImportModalAsync shows the mapping dialog with
 * the static field and table definitions. The dialog's confirmation then reaches
 * HandleImportConfirmedAsync, which maps, validates and imports the rows, then reloads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lanletro.Domain.GALLENO.Components.MasterList;
using Lanletro.Domain.GALLENO.Services.Housing;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Components.Import;
using Lanletro.Shared.Components.Toolbar;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Enums.NsModal;
using Lanletro.Shared.Export;
using Lanletro.Shared.Filtering;
using Lanletro.Shared.Import;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Pages.SubContents
{
	/// <summary>
	/// NSJ011 住居コード登録。
	/// 住居マスタの CRUD を表形式で扱う。<br />
	/// 画面共通の処理は <see cref="GallenoMasterListPageBase{TRow, TSeq}"/> 継承。<br />
	/// 住居コードは 1 桁を扱う。
	/// </summary>
	[Route("/galleno/nsj011")]
	public partial class GallenoNsj011Page
		: GallenoMasterListPageBase<HousingListRow, HousingSeq>
	{
		// ------------------------------------------------------------------
		// メニュー・列定数
		// ------------------------------------------------------------------

		private const string CodeColumn = "HS0001";

		[Inject] private IHousingService Housing { get; set; } = default!;
		[Inject] private IExportService ExportService { get; set; } = default!;
		[Inject] private IImportBindingMapper ImportMapper { get; set; } = default!;
		[Inject] private INsModalService NsModal { get; set; } = default!;
		[Inject] private ILogger<GallenoNsj011Page> Logger { get; set; } = default!;

		// ------------------------------------------------------------------
		// 画面固有の設定
		// ------------------------------------------------------------------

		protected override string MenuId => "GALLENO_NSJ011";
		protected override string HelpPage => "NSJ011";
		protected override string DomId => "nsj011";
		protected override string GridBaseClass => "galleno-nsj011-grid ns-grid-sortui";

		/// <summary>
		/// These overrides map the base class's generic row operations onto HousingListRow's SEQ
		/// and code properties.
		/// </summary>
		protected override HousingSeq SeqOf(HousingListRow row) => row.住居SEQ;
		protected override void SetSeq(HousingListRow row, HousingSeq seq) => row.住居SEQ = seq;
		protected override string CodeOf(HousingListRow row) => row.住居コード;
		protected override string CodeColumnItemId => CodeColumn;

		protected override HousingListRow CloneRow(HousingListRow row) => row.Clone();
		/// <summary>
		/// The code is canonicalized as the grid setter and ValidateRowAsync do it, and the name
		/// loses leading and trailing whitespace.
		/// </summary>
		protected override void Canonicalize(HousingListRow row)
		{
			row.住居コード = CanonicalizeCode(row.住居コード);
			row.住居名称 = row.住居名称.Trim();
		}

		/// <summary>
		/// When HousingCode.FromInput produces no Value the result is "", so callers always get a
		/// non-null string.
		/// </summary>
		internal static string CanonicalizeCode(string? code) => HousingCode.FromInput(code).Value ?? "";

		/// <summary>
		/// Only the three editable fields are copied; 住居SEQ on the target is left as it is, so the
		/// target keeps its identity.
		/// </summary>
		protected override void CopyEditableFields(HousingListRow from, HousingListRow to)
		{
			to.住居コード = from.住居コード;
			to.住居名称 = from.住居名称;
			to.住居手当 = from.住居手当;
		}

		/// <summary>
		/// Text search looks only at the code and the name; the allowance is not a filter target.
		/// </summary>
		protected override IEnumerable<string> FilterTargets(HousingListRow row)
		{
			yield return row.住居コード;
			yield return row.住居名称;
		}

		// ------------------------------------------------------------------
		// データ取得 / バッチ送信
		// ------------------------------------------------------------------

		protected override async Task<IReadOnlyList<HousingListRow>> FetchRowsAsync(GallenoSeq officeSeq)
		{
			var dtos = await Housing.GetListAsync(officeSeq);
			return dtos.Select(HousingListRow.FromDto).ToList();
		}

		protected override async Task<GallenoMasterSaveResult> SendSaveAsync(
			GallenoSeq officeSeq,
			IReadOnlyList<HousingListRow> creates,
			IReadOnlyList<HousingListRow> updates,
			IReadOnlyList<HousingSeq> deletes)
		{
			// New and existing rows go through different item factories, deletions are sent as
			// bare SEQs, and the service's four counts, Restored included, are passed back
			// unchanged.
			var batch = await Housing.SaveBatchAsync(
				officeSeq,
				creates.Select(HousingBatchItem.FromNewRow).ToList(),
				updates.Select(HousingBatchItem.FromExistingRow).ToList(),
				deletes);
			return new GallenoMasterSaveResult(batch.Created, batch.Updated, batch.Deleted, batch.Restored);
		}

		protected override string EmptyExportMessage => "出力対象の住居がありません。";
		protected override string DeleteConfirmTarget => "住居";

		// ------------------------------------------------------------------
		// 行生成・編集
		// ------------------------------------------------------------------

		private HousingListRow CreatePlaceholderRow() => new()
		{
			住居SEQ = HousingSeq.Unset,
		};

		/// <summary>
		/// Unlike CreatePlaceholderRow this pre-fills the code; both leave the SEQ as
		/// HousingSeq.Unset.
		/// </summary>
		private HousingListRow PrepareNewEdit() => new()
		{
			住居SEQ = HousingSeq.Unset,
			// 住居コードは 1〜9・0・A〜Z の未使用値を自動採番
			住居コード = SuggestNextCode(),
		};

		/// <summary>
		/// Example: code "A", name "Dorm", allowance 15000 gives "A|Dorm|15000".
		/// </summary>
		private string RowSignature(HousingListRow r) =>
			string.Join("|", r.住居コード, r.住居名称, r.住居手当);

		/// <summary>
		/// The buffer is changed in place before checking, so the canonical code is what gets
		/// saved; all three checks always run, so one call can return up to three errors, each
		/// tagged with its grid column's item ID.
		/// </summary>
		private Task<IReadOnlyList<NsInlineEditError>> ValidateRowAsync(HousingListRow buffer, bool isNew)
		{
			// コードを正規化したうえで検証（保存結果にも反映）
			buffer.住居コード = CanonicalizeCode(buffer.住居コード);

			var errors = new List<NsInlineEditError>();
			var codeError = HousingValidation.ValidateCode(buffer.住居コード);
			if (codeError is not null)
				errors.Add(new NsInlineEditError(codeError, CodeColumn));
			var nameError = HousingValidation.ValidateName(buffer.住居名称);
			if (nameError is not null)
				errors.Add(new NsInlineEditError(nameError, "HS0002"));
			var allowanceError = HousingValidation.ValidateAllowance(buffer.住居手当);
			if (allowanceError is not null)
				errors.Add(new NsInlineEditError(allowanceError, "HS0003"));
			return Task.FromResult<IReadOnlyList<NsInlineEditError>>(errors);
		}

		/// <summary>
		/// 住居コード欄の新規入力初期値。 1 桁の半角英数字（1〜9・0・A〜Z の順）から
		/// 現在の行で未使用のものを採番する。 空きがなければ空文字列を返す。
		/// </summary>
		private string SuggestNextCode()
		{
			// Codes are matched ordinally, so case matters, against the codes currently in
			// ActiveRows.
			var used = ActiveRows.Select(r => r.住居コード).ToHashSet(System.StringComparer.Ordinal);
			const string alphabet = "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ";
			// Candidates are tried in string order, 36 in all. Example: with "1", "2" and "4" in
			// use it returns "3"; with "1" through "9" in use it returns "0".
			foreach (var c in alphabet)
			{
				var candidate = c.ToString();
				if (!used.Contains(candidate))
					return candidate;
			}
			return "";
		}

		// ------------------------------------------------------------------
		// エクスポート
		// ------------------------------------------------------------------

		protected override async Task<bool> ExportSelectedAsync(IReadOnlyList<HousingListRow> rows)
		{
			var def = new ExportDefinition<HousingListRow>()
				.AddColumn("住居コード", x => x.住居コード)
				.AddColumn("住居名称", x => x.住居名称)
				.AddColumn("住居手当", x => x.住居手当);

			// The export service receives the rows, the three-column definition and the list
			// title, and its bool result is returned as is.
			return await ExportService.ExportWithFormatChoiceAsync(
				rows,
				def,
				"住居コード一覧");
		}

		// ------------------------------------------------------------------
		// 一括登録（Excel）
		// ------------------------------------------------------------------

		/// <summary>
		/// 既存行から作るインポート用のキー集合（キー列は住居コード）。
		/// </summary>
		private System.Collections.Generic.IReadOnlySet<string> ExistingImportKeys() =>
			ImportRowClassifier.BuildExistingKeys(ImportFields, ImportKeyFieldIds, Rows,
				r => r.住居コード);

		/// <summary>
		/// Excel 一括登録（インポートマッピングモーダル）を開く。
		/// </summary>
		protected override async Task OpenImportModalAsync()
		{
			var gallenoSeq = EffectiveSeq;
			if (gallenoSeq is null)
			{
				Snackbar.Warning("事業所が選択されていません。");
				return;
			}

			// The same bridge is both the modal's OnCancel handler and the dialog's CloseGuard
			// parameter, connecting the modal frame's cancel to the dialog.
			var bridge = new NsModalDelegationBridge();
			await NsModal.ShowAsync<ImportMappingDialog>(
				new NsModalOptions
				{
					Title = "インポート — 住居コード",
					ShowCloseButton = true,
					DialogFullCreated = true,
					ShowFooter = false,
					Width = "90vw",
					Height = "90vh",
					Icon = IconKey.Import,
					OnCancel = bridge.RequestCancelAsync
				},
				new Dictionary<string, object?>
				{
					["CloseGuard"] = bridge,
					["MasterTables"] = MasterTables,
					["KeyFieldIds"] = ImportKeyFieldIds,
					["ExistingKeys"] = ExistingImportKeys(),
					["OnImportConfirmed"] = EventCallback.Factory.Create<ImportConfirmedArgs>(this, HandleImportConfirmedAsync),
				});
		}

		private async Task HandleImportConfirmedAsync(ImportConfirmedArgs args)
		{
			// The office SEQ is read again at confirmation time, and the import uses that current
			// value.
			var gallenoSeq = EffectiveSeq;
			if (gallenoSeq is null)
			{
				Snackbar.Warning("事業所が選択されていません。");
				return;
			}
			// Any exception from mapping, validation, the import call or the reload is caught and
			// shown as an import-failure snackbar instead of escaping the handler.
			try
			{
				// 1) 割り当て済みの列を DTO に変換（変換エラーは conversionErrors へ）
				var conversionErrors = new List<ImportError>();
				// The table's binding is read with the indexer, while choices and links may be
				// missing and then arrive as default.
				var inputs = ImportMapper.Map<HousingImportRowDto>(
					args.FileData, args.BindPerTable["住居マスタ"],
					args.ChoicesPerTable.GetValueOrDefault("住居マスタ"),
					args.LinkPerTable.GetValueOrDefault("住居マスタ"),
					conversionErrors);

				// 2) データ検証。割り当て済みの項目 ID を渡し、エラーは行順に並べる。
				var existingKeys = args.BindPerTable["住居マスタ"].Keys.ToHashSet(System.StringComparer.Ordinal);
				// OrderBy is stable, so within a row conversion errors stay ahead of validator
				// errors. The validator receives the bound field IDs taken from the binding's
				// keys.
				var validationErrors = conversionErrors
					.Concat(ImportRowValidator.Validate(
						ImportFields, inputs, args.FileData.DataRowNumbers(), existingKeys))
					.OrderBy(e => e.Row)
					.ToList();
				// One error stops the whole import: the dialog is told, a message box lists the
				// errors, and nothing is sent. Only an empty list leads to ImportAsync with
				// DuplicateHandling.Skip, then a reload and result notice.
				if (validationErrors.Count > 0)
				{
					args.ReportValidationFailed(validationErrors);
					await MsgBoxPresets.ShowImportValidationErrorsAsync(MsgBox, validationErrors, Logger, "Galleno.Nsj011.HousingImport");
					return;
				}

				// 3) 一括登録し、再読込と結果通知を行う
				await ImportNotifier.ReloadAndNotifyAsync(
					await Housing.ImportAsync(inputs, gallenoSeq.Value.Value, DuplicateHandling.Skip, [.. existingKeys]),
					LoadAsync, Snackbar, MsgBox, Logger, "Galleno.Nsj011.HousingImport",
					"住居手当",
					args.FileData.DataRowNumbers());
			}
			catch (System.Exception ex)
			{
				SnackbarPresets.ErrorImportFailed(Snackbar, ex);
			}
		}

		/// <summary>
		/// Static initializers run in textual order, so this must stay above MasterTables, which
		/// reads it. The code field must be mapped, the name is recommended, and the allowance sets
		/// no requirement.
		/// </summary>
		private static readonly List<ImportMasterField> ImportFields = ImportFieldRules.Bind(
			HousingValidation.ValidateImportField,
			new[]
			{
				new ImportMasterField
				{
					// This Id is also the single entry in ImportKeyFieldIds, so both must change
					// together.
					Id = "住居コード",
					Label = "住居コード",
					BindingRequirement = ImportBindingRequirement.Required
				},
				new ImportMasterField { Id = "住居名称", Label = "住居名称", BindingRequirement = ImportBindingRequirement.Recommended },
				new ImportMasterField { Id = "住居手当", Label = "住居手当" },
			});

		/// <summary>
		/// 一括登録（Excel）のキー列。住居コードの単一キー。
		/// </summary>
		private static readonly IReadOnlyList<string> ImportKeyFieldIds = new[]
		{
			"住居コード",
		};

		/// <summary>
		/// "住居マスタ" is the key HandleImportConfirmedAsync uses to read the binding, choices and
		/// links, so the two must match.
		/// </summary>
		private static readonly List<ImportMasterTable> MasterTables = new()
		{
			new ImportMasterTable("住居コード", "住居マスタ", ImportFields),
		};
	}
}
