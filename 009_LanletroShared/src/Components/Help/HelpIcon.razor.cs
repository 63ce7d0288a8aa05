/*
 * Shows a help "?" button for one Key and, on click, acts on the help entry registered for that
 * page and key. The modal type shows the entry's content in a modal through HelpContentView, and
 * the Url and File types open LinkUrl through the launch service. The page is the Page parameter,
 * or the help service's current page when Page is empty. Entry is looked up afresh on each read,
 * and re-renders are triggered by help-service state changes and authoring-mode changes. The
 * component subscribes to these in OnInitialized and unsubscribes in Dispose. After any click,
 * focus is returned to the button.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Help;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.Modal;

namespace Lanletro.Shared.Components.Help;

/// <summary>
/// 画面ヘルプのトリガー ?（データ有りは #416DBF / データ無し時はグレーの静的 SVG）。
/// ページ ID は <see cref="Page"/> パラメータを使い、無ければヘルプサービスの現在ページへ
/// フォールバックする。登録データはページ×Key で検索し種別で分岐する。
/// </summary>
public class HelpIcon : ComponentBase, IDisposable
{
    /// <summary>DI コンテナ（任意サービス解決用）。</summary>
    [Inject] private IServiceProvider Services { get; set; } = default!;

    /// <summary>ヘルプ項目キー（必須）。</summary>
    [Parameter, EditorRequired] public string Key { get; set; } = string.Empty;

    /// <summary>ページ ID。未指定（空/null）はヘルプサービスの現在ページへフォールバックする。</summary>
    [Parameter] public string? Page { get; set; }

    // DI から解決するサービス（未登録は null）。
    private IHelpService? _helpService;
    /// <summary>
    /// Like _helpService, these are optional services and stay null when they are not registered.
    /// </summary>
    private IHelpAuthoringMode? _authoringMode;
    private INsModalService? _modalService;
    private ILaunchService? _launch;
    /// <summary>
    /// This is captured during rendering so RefocusAsync can move focus back to the button after a
    /// click.
    /// </summary>
    private ElementReference _btn;

    // 解決済みページ ID（Page 指定 → ヘルプサービスの現在ページ）。
    private string? EffectivePage
    {
        // An empty Page is treated the same as null and falls back to the help service's current
        // page.
        get
        {
            if (!string.IsNullOrEmpty(Page)) return Page;
            return _helpService?.CurrentPageId;
        }
    }

    // ページ × Key で検索した登録データ（データベースに存在しないと null）。
    private HelpEntry? Entry =>
        _helpService is not null
        && !string.IsNullOrEmpty(EffectivePage)
        && !string.IsNullOrEmpty(Key)
            ? _helpService.TryGet(EffectivePage!, Key)
            : null;

    /// <summary>
    /// Each read of HasData or Visible evaluates Entry again, which means a fresh TryGet lookup
    /// each time.
    /// </summary>
    private bool HasData => Entry is not null;
    /// <summary>
    /// Visible is false without a help service or without an entry; BuildRenderTree then emits
    /// nothing.
    /// </summary>
    private bool Visible => _helpService is not null && HasData;

    // データ有りは青 / データ無しはグレー。
    private string IconColor => HasData ? "#416DBF" : "#BDBDBD";

    /// <summary>
    /// Services are resolved here rather than injected directly, so that missing registrations give
    /// null instead of failing.
    /// </summary>
    protected override void OnInitialized()
    {
        _helpService = Services.GetService<IHelpService>();
        _authoringMode = Services.GetService<IHelpAuthoringMode>();
        _modalService = Services.GetService<INsModalService>();
        _launch = Services.GetService<ILaunchService>();

        // 状態変更で再描画する。
        if (_helpService is not null)
            _helpService.OnStateChanged += OnStateChanged;
        // Authoring-mode changes share the same handler, so they also cause a re-render.
        if (_authoringMode is not null)
            _authoringMode.Changed += OnStateChanged;
    }

    private void OnStateChanged()
    {
        // InvokeAsync runs StateHasChanged on the renderer's synchronization context, because the
        // events may be raised off it; the returned task is discarded.
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Removing the same handlers stops the long-lived services from holding a reference to this
    /// component after it is disposed.
    /// </summary>
    public void Dispose()
    {
        if (_helpService is not null)
            _helpService.OnStateChanged -= OnStateChanged;
        if (_authoringMode is not null)
            _authoringMode.Changed -= OnStateChanged;
    }

    private async Task OnClickAsync()
    {
        // The entry is read once into a local, so the switch and the modal use a single lookup
        // result.
        var entry = Entry;
        if (entry is null) return;  // 非表示時は到達しないが防御

        // Any display type other than the three cases falls through to the refocus with no other
        // action.
        switch (entry.Type)
        {
            case HelpDisplayType.Modal:
                await OpenModalAsync(entry);
                break;
            case HelpDisplayType.Url:
                // The Url and File cases do nothing when LinkUrl is blank or no launch service is
                // registered.
                if (!string.IsNullOrWhiteSpace(entry.LinkUrl) && _launch is not null)
                    await _launch!.LaunchAsync(LaunchTarget.Url(entry.LinkUrl!));
                break;
            case HelpDisplayType.File:
                if (!string.IsNullOrWhiteSpace(entry.LinkUrl) && _launch is not null)
                    await _launch!.LaunchAsync(LaunchTarget.OpenFile(entry.LinkUrl!));
                break;
        }

        // This runs after every branch, including when the entry type matched nothing.
        await RefocusAsync();
    }

    private async Task OpenModalAsync(HelpEntry entry)
    {
        // A null content or subject becomes an empty string before it reaches the modal.
        var content = entry.Content ?? string.Empty;
        var options = new Models.NsModalOptions
        {
            Title = entry.Subject ?? string.Empty,
            ShowHeadrForce = true,
            ShowCloseButton = false,   // ×なし
            Buttons = Enums.NsModal.NsModalButtons.OkOnly,
            ConfirmText = "閉じる",
            ConfirmVariant = MudBlazor.Variant.Outlined,
            FooterJustify = Enums.NsModal.NsFooterJustify.Center,
            BackdropClick = true,
            CloseOnEscapeKey = true,
            // サイズ未入力は既定サイズに委ねる。
            Width = string.IsNullOrWhiteSpace(entry.ModalWidth) ? null : entry.ModalWidth,
            Height = string.IsNullOrWhiteSpace(entry.ModalHeight) ? null : entry.ModalHeight,
        };
        // The modal body is a HelpContentView, so link markup inside the help content becomes
        // clickable inside the modal.
        var fragment = (Microsoft.AspNetCore.Components.RenderFragment)(builder =>
        {
            builder.OpenComponent<HelpContentView>(0);
            builder.AddAttribute(1, nameof(HelpContentView.Content), content);
            builder.CloseComponent();
        });
        // Without a modal service, the options and fragment are built but nothing is shown.
        if (_modalService is null) return;
        await _modalService.ShowAsync(options, fragment);
    }

    private async Task RefocusAsync()
    {
        // Any exception from focusing is swallowed, so a click never fails on the refocus step.
        try { await _btn.FocusAsync(); } catch { /* フォーカス失敗は無視 */ }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When hidden, no markup at all is produced, not even an empty element.
        if (!Visible) return;

        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "ns-help-icon ns-enter-nav-skip " + (HasData ? "" : "ns-help-icon--empty"));
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickAsync));
        // A tabindex of -1 removes the button from sequential tab order, while FocusAsync can
        // still focus it.
        builder.AddAttribute(4, "tabindex", "-1");
        builder.AddAttribute(5, "aria-label", "ヘルプを表示");
        // The reference is refreshed on each render that outputs the button.
        builder.AddElementReferenceCapture(6, value => _btn = value);
        builder.OpenComponent<NsIcon>(7);
        builder.AddComponentParameter(8, "Glyph", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 17h-2v-2h2v2zm2.07-7.75l-.9.92C13.45 12.9 13 13.5 13 15h-2v-.5c0-1.1.45-2.1 1.17-2.83l1.24-1.26c.37-.36.59-.86.59-1.41 0-1.1-.9-2-2-2s-2 .9-2 2H8c0-2.21 1.79-4 4-4s4 1.79 4 4c0 .88-.36 1.68-.93 2.25z\"/>");
        // The icon color follows HasData.
        builder.AddComponentParameter(9, "Color", IconColor);
        builder.AddComponentParameter(10, "Size", "1.5rem");
        builder.CloseComponent();
        builder.CloseElement();
    }
}
