/*
 * Shows the office selection dialog for the legacy system, loading offices through
 * IGallenoListProvider and using the same call for the dialog's reload. SelectAsync writes an open
 * entry to the usage log, fetches the list, and opens the shared dialog with the current office
 * preselected. On a choice it makes that office current through ICurrentGallenoService, then logs
 * the result kind. A _selecting flag turns away overlapping calls, and the new-office button
 * launches the OLDJGY_SHAA01 menu.
 */
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lanletro.Menu.Wpf.Definitions;
using Lanletro.Menu.Wpf.Extensions;
using Lanletro.Shared.Context;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Galleno;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.OfficeSelect;
using Lanletro.Shared.Services.MessageBox;

namespace Lanletro.Menu.Wpf.OfficeSelect;

// ─── オフィス選択サービス本体 ────────────────────────────────────────────
// 事業所一覧は `IGallenoListProvider` から取得する。
//
// オフィス選択は共通部品のオフィス選択ダイアログ（`ShowOfficeSelectDialogAsync`）を使い、
// ダイアログの再取得関数へも IGallenoListProvider 経由の同じ経路（GetGallenoListAsync）を渡す。
// 多重表示の防止（_selecting）はこのサービスで行う。
public class OfficeSelectService : IOfficeSelectService
{
    private readonly IDialogService _dialogService;
    private readonly IGallenoListProvider _gallenoListProvider;
    private readonly ICurrentGallenoService _currentGalleno;
    private readonly IMessageBoxService _msgBox;
    private readonly ILaunchService _launchService;
    private readonly IArgumentResolver _argumentResolver;
    private readonly ILogger<OfficeSelectService> _logger;
    private readonly IUsageLog _usageLog;

    // 「新規作成」ボタン押下時に起動する事業所の新規作成メニューの MenuId
    private const string NewOfficeMenuId = "OLDJGY_SHAA01";

    public OfficeSelectService(
        IDialogService dialogService,
        IGallenoListProvider gallenoListProvider,
        ICurrentGallenoService currentGalleno,
        IMessageBoxService msgBox,
        ILaunchService launchService,
        IArgumentResolver argumentResolver,
        ILogger<OfficeSelectService> logger,
        IUsageLog usageLog)
    {
        _dialogService = dialogService;
        _gallenoListProvider = gallenoListProvider;
        _currentGalleno = currentGalleno;
        _msgBox = msgBox;
        _launchService = launchService;
        _argumentResolver = argumentResolver;
        _logger = logger;
        _usageLog = usageLog;
    }

    // 多重起動（多重押下）対策: ダイアログ表示中ガードで多重表示を防ぐ。
    private bool _selecting;

    public async Task<GallenoDto?> SelectAsync(LegacyOfficeSelectSource source)
    {
        // A call made while another is still awaiting returns null at once, writes no usage log
        // entry, and leaves the flag alone; only the call that set the flag clears it in finally.
        if (_selecting)
            return null;
        _selecting = true;
        try
        {
            _logger.LogInformation("事業所選択を開始");
            // The open entry is written before the fetch, so a failed fetch leaves an open entry
            // with no matching result entry.
            _usageLog.LegacyOfficeSelectOpen(source);

            // 事業所一覧を取得
            IReadOnlyList<GallenoDto> offices;
            try
            {
                // Provider exceptions are logged and shown in an error box, then null is returned;
                // finally still clears the guard.
                offices = await _gallenoListProvider.GetGallenoListAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "事業所一覧の取得に失敗しました。");
                await _msgBox.Error("事業所一覧の取得に失敗しました。\n詳細はログを確認してください。", "エラー");
                return null;
            }
            // CurrentGalleno is read with ?. here, so logging works with no current office; the
            // same value becomes the dialog's initial selection.
            _logger.LogDebug("OfficeCount={OfficeCount} CurrentCode={CurrentCode}", offices.Count, _currentGalleno.CurrentGalleno?.Code);

            // 現在選択中の事業所を初期選択とするオフィス選択ダイアログを開く。
            // 「新規作成」ボタンが使われたときは事業所の新規作成メニュー（NewOfficeMenuId）を起動する処理を渡す。
            var res = await _dialogService.ShowOfficeSelectDialogAsync(
                offices,
                _currentGalleno.CurrentGalleno,
                "事業所選択",
                false,
                () => _gallenoListProvider.GetGallenoListAsync(),
                LaunchNewOfficeAsync,
                false,
                true,
                OfficeSelectSystem.Legacy,
                null,
                false);
            // Only a chosen office replaces the current one; when the dialog returns null, the
            // current office is kept.
            if (res is not null)
            {
                _currentGalleno.ChangeCurrentGalleno(res);
            }
            {
                // Both outcomes are reported: Selected when an office came back, NoSelection
                // otherwise. The code detail goes to the debug log only on a selection.
                var resultKind = res is not null ? OfficeSelectResultKind.Selected : OfficeSelectResultKind.NoSelection;
                _usageLog.LegacyOfficeSelectResult(source, resultKind);
                if (res is not null)
                    _logger.LogDebug("事業所選択結果詳細 LegacyOfficeSelectResultDetail Code={Code}", res.Code);
            }
            return res;
        }
        finally
        {
            _selecting = false;
        }
    }

    // 新規作成ボタン押下時の遷移処理。事業所の新規作成メニュー（NewOfficeMenuId）を起動する。
    private async Task LaunchNewOfficeAsync()
    {
        // This follows the same lookup pattern as the migration service, but for OLDJGY_SHAA01. A
        // missing item shows AppLaunchFailed for SHAA01 and returns without launching, and no
        // create intent is raised on this path.
        var item = MenuItems.Items.FirstOrDefault(i => i.MenuId == NewOfficeMenuId);
        if (item is null)
        {
            _logger.LogWarning(
                "{MenuId} メニュー項目が見つからないため新規作成を中止", NewOfficeMenuId);
            await _msgBox.Error(MsgText.AppLaunchFailed("SHAA01"), "エラー");
            return;
        }
        _logger.LogInformation(
            "事業所の新規作成 (SHAA01) を起動");
        var target = LaunchTarget.FromMenuItem(item, _argumentResolver);
        await _launchService.LaunchAsync(target);
    }
}
