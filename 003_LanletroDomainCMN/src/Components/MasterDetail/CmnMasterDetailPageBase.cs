/*
 * Base class for master-detail sub-window pages whose input fields are identified by the enum
 * TField. The derived page supplies the field validators, the display order of errors and the
 * postal-address properties, and this class turns them into blur-time error messages, error
 * snackbars and focus moves. InitPageControllers must run once the injected services are set and
 * before anything renders, because LoadingVisible reads _postalSearch. PostalHost adapts the page
 * to the postal auto-search controller: it routes address values through the abstract Master*
 * properties, sets and clears the postal-code field error, and moves focus afterwards.
 * RegisterGuards and UnregisterGuards attach the page, keyed by WindowId, to the dirty-tracking
 * registry and the sub-window close handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Domain.CMN.Internal;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Dirty;
using Lanletro.Shared.Export;
using Lanletro.Shared.Import;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.AddressSearch;
using Lanletro.Shared.Services.EventBus;
using Lanletro.Shared.Services.Import;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.Services.Snackbar;

namespace Lanletro.Domain.CMN.Components.MasterDetail
{
    /// <summary>
    /// マスター明細サブ画面ページのための共通プログラム層。
    ///
    /// 共通部として入力レベルチェックに加え、画面異動の保護（<see cref="IDirtyAware"/>／
    /// <see cref="ISubWindowCloseHandler"/>）、住所自動検索、エラー時の先頭項目フォーカス、サブ画面
    /// のウィンドウキー初期化を持つ。
    /// </summary>
    public abstract class CmnMasterDetailPageBase<TField> : ComponentBase, IDirtyAware, ISubWindowCloseHandler
        where TField : struct, Enum
    {
        // ── 依存（[Inject]） ──
        [Inject] protected IMessageBoxService MsgBox { get; set; } = default!;
        [Inject] protected ISnackbarService Snackbar { get; set; } = default!;
        [Inject] protected ISubWindowService SubWindow { get; set; } = default!;
        [Inject] protected IAppEventBus EventBus { get; set; } = default!;
        [Inject] protected IJSRuntime JS { get; set; } = default!;
        [Inject] protected IExportService ExportService { get; set; } = default!;
        [Inject] protected IDirtyTrackerRegistry DirtyRegistry { get; set; } = default!;
        [Inject] protected INsModalService NsModal { get; set; } = default!;
        [Inject] protected IAddressSearchService AddressSearch { get; set; } = default!;
        [Inject] protected IFileOpenService FileOpen { get; set; } = default!;
        [Inject] protected IImportBindingMapper ImportMapper { get; set; } = default!;
        [Inject] protected IUsageLog UsageLog { get; set; } = default!;

        /// <summary>
        /// Cascaded window id that keys the guard registrations, CloseSelf and the postal-search
        /// host, so all of them act on this one sub-window.
        /// </summary>
        [CascadingParameter] protected Guid WindowId { get; set; }

        /// <summary>サブ画面名と取込／出力のダイアログ名で共有するタイトル。</summary>
        protected string SubWindowTitleFor(params string[] tail)
            => SubWindowTitle.Search(WindowTitle, tail);

        /// <summary>一覧行のキーを読み込み完了時に差し込む。</summary>
        protected string PinnedRecordCode { get; private set; } = null!;
        protected string PinnedRecordName { get; private set; } = null!;

        /// <summary>
        /// Sets code and name together; until this is called, both properties hold null despite
        /// their non-nullable type.
        /// </summary>
        protected void PinRecordIdentity(string code, string name)
        {
            PinnedRecordCode = code;
            PinnedRecordName = name;
        }

        /// <summary>
        /// While false, the overlay stays visible with the loading message, whatever the other
        /// flags are.
        /// </summary>
        protected bool _loaded;
        protected bool _processing;
        protected string _processingMessage = "保存中...";
        /// <summary>処理中表示。</summary>
        protected bool LoadingVisible => !_loaded || _postalSearch.IsSearching || _processing;
        /// <summary>
        /// Priority order is loading, then address search, then the caller-set processing text;
        /// e.g. a loaded page that is both searching and processing shows the address-search
        /// message.
        /// </summary>
        protected string LoadingMessage => !_loaded ? "読み込み中..." : (_postalSearch.IsSearching ? "住所検索中..." : (_processing ? _processingMessage : ""));

        /// <summary>処理中の再入防止。</summary>
        protected bool _busy;

        /// <summary>ナビゲーションレールの折り畳み状態。</summary>
        protected bool _navCollapsed;
        protected void ToggleNav() => _navCollapsed = !_navCollapsed;

        // ── バリデーション状態（入力レベル） ──

        protected readonly FieldErrorState<TField> _fieldErrors = new FieldErrorState<TField>();

        // ── 画面固有の宣言 ──

        /// <summary>使用メニュー登録テーブルに記録する URL（Usage）。</summary>
        protected abstract string UsageMenuId { get; }

        /// <summary>ページ内スクロール＋スクロール連動ナビのコンテナ（.md-content）。</summary>
        protected abstract string ScrollSelector { get; }

        /// <summary>サブ画面タイトルの基底名（例: "血液型マスター設定"）。</summary>
        protected abstract string WindowTitle { get; }

        /// <summary>任意で入力レベルチェック（形式のみ）を行う項目か。</summary>
        protected abstract bool ValidatesOnBlur(TField field);

        /// <summary>当該項目が持つ入力レベルエラーを返す（画面のバリデータをそのまま呼ぶ）。</summary>
        protected abstract IEnumerable<string> ValidateFieldOnBlur(TField field);

        /// <summary>表示順で先頭の項目のうち入力エラーがあるもの（無ければ null）。</summary>
        protected abstract TField? FirstErrorFieldInDisplayOrder { get; }

        /// <summary>エラーの先頭項目を含む節を開く。閉じた節の中身は DOM に無くフォーカスできないため。</summary>
        protected abstract bool ExpandSectionOfFirstError();

        // ── 住所自動検索 ──

        protected abstract string MasterPostalCode { get; set; }
        protected abstract string MasterPrefectureCode { get; set; }
        protected abstract string MasterAddress1 { get; set; }
        protected abstract string MasterAddress2 { get; set; }
        /// <summary>郵便番号の入力項目（該当する住所が無いときエラーを付ける）。</summary>
        protected abstract TField PostalCodeField { get; }
        /// <summary>住所を反映したときフォーカスを移す先。</summary>
        protected abstract TField Address2Field { get; }

        /// <summary>呼出し元から受取るコード。</summary>
        [Parameter] public string Code { get; set; } = "";

        /// <summary>
        /// Starts true, so a page counts as new until a derived page clears the flag.
        /// </summary>
        protected bool _isNew = true;

        // ── ページ制御（処理中オーバーレイ・エラー先頭項目フォーカス・ウィンドウキー） ──

        protected Lanletro.Shared.Components.Forms.FirstErrorFocusController _errorFocus = null!;
        protected Lanletro.Shared.Services.AddressSearch.PostalAutoSearchController _postalSearch = null!;

        /// <summary>注入済みのサービスでページ制御を生成する。</summary>
        protected void InitPageControllers()
        {
            // Both controllers take injected services, so this has to run after injection, for
            // example in OnInitialized; requestRender goes through InvokeAsync so re-renders from
            // controller callbacks run on the renderer's context.
            _errorFocus = new Lanletro.Shared.Components.Forms.FirstErrorFocusController(JS, 250);
            _postalSearch = new Lanletro.Shared.Services.AddressSearch.PostalAutoSearchController(
                AddressSearch, MsgBox, SubWindow, Snackbar, new PostalHost(this),
                requestRender: () => InvokeAsync(StateHasChanged));
        }

        /// <summary>PostalAutoSearchController から見た画面。</summary>
        private sealed class PostalHost : Lanletro.Shared.Services.AddressSearch.IPostalAutoSearchHost
        {
            private readonly CmnMasterDetailPageBase<TField> _page;
            public PostalHost(CmnMasterDetailPageBase<TField> page) => _page = page;
            /// <summary>
            /// Each setter turns null into "", so the page's address properties never receive null
            /// from the controller.
            /// </summary>
            public string PostalCode { get => _page.MasterPostalCode; set => _page.MasterPostalCode = value ?? ""; }
            public string PrefectureCode { get => _page.MasterPrefectureCode; set => _page.MasterPrefectureCode = value ?? ""; }
            public string Address1 { get => _page.MasterAddress1; set => _page.MasterAddress1 = value ?? ""; }
            public string Address2 { get => _page.MasterAddress2; set => _page.MasterAddress2 = value ?? ""; }
            public Guid WindowId => _page.WindowId;
            public string BuildSubWindowTitle(params string[] tail) => _page.SubWindowTitleFor(tail);
            /// <summary>
            /// Clears any earlier not-found error before a new search, so a stale message does not
            /// outlive the new result.
            /// </summary>
            public void OnAutoSearchStarting() => _page.ClearFieldError(_page.PostalCodeField);
            public void OnAddressNotFound()
            {
                // Marks the postal-code field and moves focus back to it without awaiting;
                // FocusAfterPostalSearchAsync swallows its own script errors.
                _page._fieldErrors.Set(_page.PostalCodeField, new[] { "該当する住所がありません。" });
                _ = _page.FocusAfterPostalSearchAsync(false);
            }
            public void OnAddressApplied(Lanletro.Shared.Services.AddressSearch.AddressDto a) => _page.ClearFieldError(_page.PostalCodeField);
            public void OnPostalCodeApplied() => _page.ClearFieldError(_page.PostalCodeField);
            /// <summary>
            /// True sends focus to the end of the Address2 input; false sends it back to the
            /// postal-code input.
            /// </summary>
            public void OnSearchReturned(bool addressApplied) => _ = _page.FocusAfterPostalSearchAsync(addressApplied);
            public string PrefectureName(string code) => CmnFormat.Prefecture(code);
        }

        protected IEnumerable<string> FieldErrors(TField f) => _fieldErrors.Errors(f);
        protected void ClearFieldError(TField f) => _fieldErrors.Clear(f);

        /// <summary>出力処理。</summary>
        protected abstract Task ExportProcess();

        /// <summary>閉じてよいかを返す。</summary>
        public abstract Task<bool> CanCloseAsync();

        /// <summary>入力項目のフォーカスが外れたとき入力エラーを判定して表示する。</summary>
        protected void OnFieldBlur(string fieldName)
        {
            // The name must match a TField member exactly, since this TryParse overload is
            // case-sensitive; unknown names end the handler silently.
            if (!System.Enum.TryParse<TField>(fieldName, out var field)) return;
            if (!ValidatesOnBlur(field)) return;
            // ToArray runs the validator once and stores its current messages for this field.
            _fieldErrors.Set(field, ValidateFieldOnBlur(field).ToArray());
            StateHasChanged();
        }

        /// <summary>
        /// バリデータの結果をエラー領域へ転写し、エラーがあればスナックバーで知らせる。
        /// </summary>
        /// <returns>入力エラーが無いとき true。</returns>
        protected bool ReportFieldErrors(IReadOnlyDictionary<TField, IReadOnlyList<string>> errors)
        {
            // Replaces the whole error set with the validator result, so errors on fields absent
            // from the dictionary go away too; returns true when nothing remains, otherwise raises
            // the input-error snackbar and returns false.
            _fieldErrors.Replace(errors);
            if (!_fieldErrors.HasErrors) return true;

            Lanletro.Shared.Messages.SnackbarPresets.ErrorInputInvalid(Snackbar);
            return false;
        }

        // ── エラー時の先頭項目フォーカス（共通部） ──
        // FocusId は TField 名。

        /// <summary>エラー反映後、必要なら先頭項目へフォーカスする。</summary>
        protected async Task FocusFirstErrorIfRequestedAsync()
            => await _errorFocus.FocusIfRequestedAsync(
                _formRoot, FirstErrorFieldInDisplayOrder?.ToString());

        // ── ナビゲーションガード ──

        public abstract bool HasUnsavedChanges { get; }

        protected Microsoft.AspNetCore.Components.ElementReference _pageRoot;
        protected Microsoft.AspNetCore.Components.ElementReference _formRoot;

        protected Lanletro.Shared.Models.NsModalDelegationBridge? _activeModalCloseBridge;

        protected bool _winKeysInited;

        /// <summary>
        /// サブ画面のウィンドウキーを一度だけ初期化する。
        /// </summary>
        protected async Task EnsureWindowKeysAsync()
        {
            // The flag is set only after the script call succeeds, so an attempt that throws, for
            // example before the element exists, is retried on the next call.
            if (_winKeysInited) return;
            try
            {
                await JS.InvokeVoidAsync("nsForm.initWindowKeys", _pageRoot);
                _winKeysInited = true;
            }
            catch { }
        }

        /// <summary>実際に登録した場合だけ解除する。</summary>
        protected void DisposeWindowKeys()
        {
            if (!_winKeysInited) return;
            // The call is not awaited, so the catch covers only exceptions thrown while starting
            // it.
            try { JS.InvokeVoidAsync("nsForm.disposeWindowKeys", _pageRoot); }
            catch { }
        }

        /// <summary>
        /// スクロール連動ナビ。コンテナのセレクタには <see cref="ScrollSelector"/> を使う。
        /// </summary>
        protected async Task InitSectionSpyAsync(object selfReference)
        {
            // selfReference is handed to the script unchanged, with the same ScrollSelector that
            // DisposeSectionSpy passes later.
            try { await JS.InvokeVoidAsync("NsBlade.initSectionSpy", ScrollSelector, selfReference); }
            catch { }
        }

        protected void DisposeSectionSpy()
        {
            try { _ = JS.InvokeVoidAsync("NsBlade.disposeSectionSpy", ScrollSelector); }
            catch { }
        }

        /// <summary>
        /// Unlike the other script helpers, this has no catch, so failures reach the caller through
        /// the returned task.
        /// </summary>
        protected Task ScrollIntoViewAsync(Microsoft.AspNetCore.Components.ElementReference target)
            => JS.InvokeVoidAsync("NsBlade.scrollIntoView", target).AsTask();

        // ── 変更追跡とナビゲーションガード（仕様: 画面異動の保護） ──

        protected void RegisterGuards()
        {
            // From here on, HasUnsavedChanges and CanCloseAsync of this page are consulted for
            // WindowId; UnregisterGuards removes both entries in reverse order.
            DirtyRegistry.Register(this, WindowId);
            SubWindow.RegisterCloseHandler(WindowId, this);
        }

        protected void UnregisterGuards()
        {
            SubWindow.UnregisterCloseHandler(WindowId);
            DirtyRegistry.Unregister(this, WindowId);
        }

        protected void CloseSelf() => SubWindow.CloseWindow(WindowId);
        /// <summary>
        /// Shows an informational snackbar built from the label instead of running any action.
        /// </summary>
        protected void Stub(string label) => Snackbar.Info(MsgText.NotImplemented(label));

        // ── ツールバー処理（仕様: 画面制御） ──

        /// <summary>
        /// 未保存の変更があれば破棄を確認し、破棄するときだけ閉じる。
        /// </summary>
        protected async Task OnCancel()
        {
            // Asks only when there are unsaved changes; if the user declines to discard, the
            // window stays open.
            if (HasUnsavedChanges && !await MsgBoxPresets.ConfirmDiscardChanges(MsgBox))
                return;

            CloseSelf();
        }

        /// <summary>出力処理を呼ぶ。</summary>
        protected Task OnExport() => ExportProcess();

        protected async Task FocusAfterPostalSearchAsync(bool addressApplied)
        {
            try
            {
                // Focus targets are found through selectors built from the enum member names, the
                // same ids used for first-error focus.
                if (addressApplied)
                    await JS.InvokeVoidAsync("nsForm.focusEnd", _formRoot,
                        Lanletro.Shared.Components.Forms.FirstErrorFocus.Selector(Address2Field.ToString()));
                else
                    await JS.InvokeVoidAsync("nsForm.focusFirst", _formRoot,
                        Lanletro.Shared.Components.Forms.FirstErrorFocus.Selector(PostalCodeField.ToString()));
            }
            catch { }
        }
    }
}
