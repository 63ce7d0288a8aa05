using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Lanletro.Domain.CMN.Components.MasterDetail;
using Lanletro.Domain.CMN.Internal;
using Lanletro.Domain.CMN.Services.JimuUnion;
using Lanletro.Shared.Enums.NsModal;
using Lanletro.Shared.Kaiseki.Search;
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.Abstractions.WindowHost;
using Lanletro.Shared.Services.Validation;
using Lanletro.Shared.Services.Validation.FieldRules;
using Lanletro.Shared.SubWindows;
using MudBlazor;

namespace Lanletro.Domain.CMN.Pages.SubContents;

public partial class CmnNsc004DetailPage : CmnMasterDetailPageBase<JimuUnionField>, IAsyncDisposable
{


    internal readonly JimuUnionEditWork _work = new();

    private bool _expBasic = true;
    private bool _expRoho = true;
    private bool _expBank = true;
    private bool _expYobi = true;

    /// <summary>
    /// Ordinal comparison, so codes differing only by case or culture rules count as distinct.
    /// </summary>
    private IReadOnlySet<string> _bankDupCodes = new HashSet<string>(StringComparer.Ordinal);
    /// <summary>
    /// Keyed by row id; each entry holds the byte-length fields that are too long for that row.
    /// </summary>
    private readonly Dictionary<int, IReadOnlySet<JimuUnionBankByteField>> _bankOverlongByRowId = new();

    private List<string> _prefCodes = CmnFormat.PrefectureCodes.ToList();
    private Func<string, string> _prefLabel = c => CmnFormat.Prefecture(c);

    /// <summary>
    /// A null rowId means a new account; the dialog title and the cancel handling below both depend
    /// on it.
    /// </summary>
    private async Task OpenBankDialogAsync(int? rowId, JimuUnionBankAccountDto item, bool initiallyDeleted)
    {
        var bridge = new NsModalDelegationBridge();
        var opts = new NsModalOptions
        {
            Title = rowId is null ? "銀行口座登録 — 新規" : "銀行口座登録 — 編集",
            TitleAccentColor = "#416DBF",
            ShowFooter = false,
            ShowCloseButton = false,
            DialogFullCreated = true,
            Width = "44rem",
            OnBackdropClick = bridge.RequestCloseAsync,
        };
        // Set only by the OnConfirmed callback, so it stays false when the dialog is closed by the
        // backdrop or cancelled.
        var confirmed = false;
        // The bridge is exposed while the dialog is open so other code can close it; the finally
        // block clears it even if the dialog throws.
        _activeModalCloseBridge = bridge;
        try
        {
            await NsModal.ShowAsync<CmnNsc004BankAccountDialog>(opts, new Dictionary<string, object?>
            {
                ["RowId"] = rowId,
                ["Item"] = item,
                ["InitiallyDeleted"] = initiallyDeleted,
                ["OwnerWindowId"] = WindowId,
                ["ParentWindowTitle"] = WindowTitle,
                ["CloseBridge"] = bridge,
                ["OnConfirmed"] = EventCallback.Factory.Create<CmnBankEditResult>(
                  this, r => { confirmed = true; OnBankConfirmed(r); }),
            });
        }
        finally
        {
            _activeModalCloseBridge = null;
        }

        // A new entry that closes without confirmation reopens the reserve section and asks for
        // focus there; edits and confirmed entries leave sections as they are.
        if (rowId is null && !confirmed) { _expYobi = true; _pendingYobiFocus = true; }
        StateHasChanged();
    }

    private enum RohoView
    {
        Standard = 0,
        Ex1 = 1,
        Ex2 = 2,
        Ex3 = 3,
    }

    private enum Section
    {
        Basic = 0,
        Roho = 1,
        Bank = 2,
        Yobi = 3,
    }
}
