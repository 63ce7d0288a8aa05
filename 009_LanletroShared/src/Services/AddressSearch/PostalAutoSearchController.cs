/*
 * Drives postal-code address lookup for a host form. Focus-out or input completion starts an
 * automatic search when the code is complete and its digits differ from the value seen at
 * focus-in. One exact hit is applied, several hits open the search window, and none notifies the
 * host. Applying an address asks before overwriting filled fields. A manual open requested during
 * an automatic search is deferred until that search ends. After Detach, the open, search and apply
 * paths return early.
 */
using Lanletro.Shared.Components.AddressSearch;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.ValueObjects;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lanletro.Shared.Services.AddressSearch;

public sealed class PostalAutoSearchController
{
    private readonly IAddressSearchService _addressSearch;
    private readonly IMessageBoxService _msgBox; private readonly ISubWindowService _subWindow; private readonly ISnackbarService _snackbar;
    private readonly IPostalAutoSearchHost _host; private readonly Func<Task> _notifyStateChangedAsync;
    /// <summary>
    /// _zipFocusValue holds the postal code last seen at focus-in or last applied, and is used to
    /// skip searching an unchanged value. _pendingManualOpen remembers a manual open requested
    /// while _zipSearching is true.
    /// </summary>
    private string? _zipFocusValue; private bool _zipSearching; private bool _pendingManualOpen; private bool _detached;
    public PostalAutoSearchController(IAddressSearchService addressSearch, IMessageBoxService msgBox, ISubWindowService subWindow, ISnackbarService snackbar, IPostalAutoSearchHost host, Func<Task> requestRender)
    { _addressSearch = addressSearch; _msgBox = msgBox; _subWindow = subWindow; _snackbar = snackbar; _host = host; _notifyStateChangedAsync = requestRender; }
    public bool IsSearching => _zipSearching;
    /// <summary>
    /// Also closes the search window opened under this host's AddressSearchKey.
    /// </summary>
    public void Detach() { _detached = true; _subWindow.CloseWindowByKey(_host.AddressSearchKey); }
    public Task OpenAddressSearchAsync()
    {
        if (_detached) return Task.CompletedTask;
        if (_zipSearching) { _pendingManualOpen = true; return Task.CompletedTask; }
        // The window is keyed by AddressSearchKey. When the service reports Reactivated, a
        // snackbar shows that it is already open. A selection made in the window is applied with
        // fromManualSearch set to true.
        var outcome = _subWindow.OpenWindow(typeof(NsAddressSearchWindowPage), null, new Dictionary<string, object?> { ["OwnerWindowId"] = _host.WindowId, ["InitialKeyword"] = _host.PostalCode ?? "", ["OnSelected"] = (Func<AddressDto, Task>)(a => ApplyPickedAddressAsync(a, true)), ["OnClosedWithoutSelection"] = (Func<Task>)(() => { if (!_detached) _host.OnSearchReturned(false); return Task.CompletedTask; }) }, _host.BuildSubWindowTitle("郵便番号検索"), null, _host.AddressSearchKey, null, null, false, _host.WindowId, 640, 540);
        if (outcome == SubWindowOpenOutcome.Reactivated) SnackbarPresets.AlreadyOpen(_snackbar);
        return Task.CompletedTask;
    }
    public void OnFocusIn(FocusEventArgs e) => _zipFocusValue = _host.PostalCode;
    public Task OnFocusOut(FocusEventArgs e) => TryAutoSearchZipAsync();
    public Task OnInputCompleted() => TryAutoSearchZipAsync();
    private async Task TryAutoSearchZipAsync()
    {
        if (_detached) return;
        var raw = _host.PostalCode; var digits = PostalCode.DigitsOnly(raw);
        // Only digits are compared, so reformatting 1000001 as 100-0001 does not start a new
        // search.
        if (digits == PostalCode.DigitsOnly(_zipFocusValue)) return;
        if (!PostalCode.IsCompleteFormat(raw)) return;
        _zipFocusValue = raw; _host.OnAutoSearchStarting(); _zipSearching = true;
        IReadOnlyList<AddressDto>? list;
        // Any search exception is treated as no result. The flag is cleared in finally so that
        // later manual opens are not deferred.
        try { list = await _addressSearch.SearchAsync(digits, "all"); } catch { list = null; } finally { _zipSearching = false; }
        if (_detached) return;
        var openAfter = _pendingManualOpen; _pendingManualOpen = false;
        if (list is null) { if (openAfter) await OpenAddressSearchAsync(); return; }
        // Only entries whose postal digits exactly equal the typed digits count as hits.
        var hits = list.Where(a => PostalCode.DigitsOnly(a.郵便番号) == digits).ToList();
        // When a deferred manual open is pending, no hits opens the search window instead of
        // reporting the address as not found.
        if (hits.Count == 0) { if (openAfter) { await OpenAddressSearchAsync(); return; } _host.OnAddressNotFound(); await _notifyStateChangedAsync(); return; }
        if (hits.Count > 1) { await _msgBox.Warning("住所が複数件見つかりました。\n検索画面から適した住所を選択してください。", "警告"); await OpenAddressSearchAsync(); return; }
        await ApplyPickedAddressAsync(hits[0]);
    }
    public async Task ApplyPickedAddressAsync(AddressDto a, bool fromManualSearch = false)
    {
        if (_detached) return;
        // Confirmation is asked only when the prefecture or either address field already has text.
        // The message shows the host's prefecture name, if any, and the address parts on a second
        // line.
        if (!string.IsNullOrWhiteSpace(_host.PrefectureCode) || !string.IsNullOrWhiteSpace(_host.Address1) || !string.IsNullOrWhiteSpace(_host.Address2))
        {
            var pref = _host.PrefectureName(a.都道府県コード) ?? "";
            var rest = string.Join(" ", (new[] { a.住所1, a.住所2 }).Where(s => !string.IsNullOrWhiteSpace(s)));
            var display = string.Join("\n", (new[] { pref, rest }).Where(s => !string.IsNullOrWhiteSpace(s)));
            var ok = fromManualSearch ? await MsgBoxPresets.ConfirmOverwriteAddressFromManualSearch(_msgBox, display) : await MsgBoxPresets.ConfirmOverwriteAddress(_msgBox, display);
            if (_detached) return;
            if (!ok)
            {
                // Declining a manual pick still applies its postal code but keeps the address
                // fields. Declining an automatic hit only records the current code, so the same
                // value is not searched again at the next focus-out.
                if (fromManualSearch) { _host.PostalCode = PostalCode.DigitsOnly(a.郵便番号); _zipFocusValue = _host.PostalCode; _host.OnPostalCodeApplied(); await _notifyStateChangedAsync(); _host.OnSearchReturned(true); return; }
                _zipFocusValue = _host.PostalCode; return;
            }
        }
        // The code is stored as digits only, and _zipFocusValue follows it so that applying does
        // not trigger another automatic search.
        _host.PostalCode = PostalCode.DigitsOnly(a.郵便番号); _zipFocusValue = _host.PostalCode;
        _host.PrefectureCode = a.都道府県コード; _host.Address1 = a.住所1; _host.Address2 = a.住所2;
        _host.OnAddressApplied(a); await _notifyStateChangedAsync(); _host.OnSearchReturned(true);
    }
}
