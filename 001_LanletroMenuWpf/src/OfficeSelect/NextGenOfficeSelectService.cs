/*
 * Shows the office selection dialog for migrated offices, taking the list from the CustomerDb
 * client instead of the legacy list provider. SelectAsync reads the signed-in user's oid claim,
 * checks that it is a GUID, fetches the permitted offices, and picks the initial row by comparing
 * each office's Seq with the stored selected Seq (null if none is stored or none matches). It then
 * opens the shared dialog with a reload function for the same user and NavigateToNewOfficeAsync
 * for the new-office button. While that call runs, it listens for close requests. A chosen office
 * is written back to ISelectedGallenoSeqService; on failure or cancel the method returns null.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lanletro.Menu.Wpf.Definitions;
using Lanletro.Menu.Wpf.Extensions;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Context;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Galleno;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.OfficeSelect;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Menu.Wpf.OfficeSelect;

// ─── β版サービス本体 ────────────────────────────────────────────
// 一覧取得元を CustomerDb（GetPermittedGallenoAsync）とする事業所選択。
// ILegacySystemService / SQLite には依存しない（移行オフィス向け）。
//
// オフィス選択は共通部品のオフィス選択ダイアログ（`ShowOfficeSelectDialogAsync`）を使う。
// 新規作成遷移（NavigateToNewOfficeAsync）はこのサービス側で担う。
public class NextGenOfficeSelectService : INextGenOfficeSelectService
{
    private readonly IDialogService _dialogService;
    private readonly ICustomerDbGallenoClient _gallenoClient;
    private readonly IAuthService _authService;
    private readonly ISelectedGallenoSeqService _selectedGallenoSeq;
    private readonly IMessageBoxService _msgBox;
    private readonly IOfficeCreateIntent _officeCreateIntent;
    private readonly ILaunchService _launchService;
    private readonly IArgumentResolver _argumentResolver;
    private readonly INextGenOfficeSelectRequest _selectRequest;
    private readonly ILogger<NextGenOfficeSelectService> _logger;

    // 画面タイトル（β版識別用に「(β版)」を付与）
    private const string Title = "事業所選択(β版)";

    // 新規作成で起動する事業所一覧メニューの MenuId
    private const string OfficeListMenuId = "GALLENO_NSJ100";

    public NextGenOfficeSelectService(
        IDialogService dialogService,
        ICustomerDbGallenoClient gallenoClient,
        IAuthService authService,
        ISelectedGallenoSeqService selectedGallenoSeq,
        IMessageBoxService msgBox,
        IOfficeCreateIntent officeCreateIntent,
        ILaunchService launchService,
        IArgumentResolver argumentResolver,
        INextGenOfficeSelectRequest selectRequest,
        ILogger<NextGenOfficeSelectService> logger)
    {
        _dialogService = dialogService;
        _gallenoClient = gallenoClient;
        _authService = authService;
        _selectedGallenoSeq = selectedGallenoSeq;
        _msgBox = msgBox;
        _officeCreateIntent = officeCreateIntent;
        _launchService = launchService;
        _argumentResolver = argumentResolver;
        _selectRequest = selectRequest;
        _logger = logger;
    }

    public async Task<GallenoDto?> SelectAsync()
    {
        _logger.LogInformation("事業所選択(β版) を開始");

        // ログインユーザの oid claim を Entra オブジェクト ID として利用
        var claims = await _authService.GetClaimsAsync();
        // A missing claim and an empty value are treated alike: an error box is shown and null is
        // returned before any network call.
        if (!claims.TryGetValue("oid", out var userId) || string.IsNullOrEmpty(userId))
        {
            _logger.LogWarning("oid claim が取得できないため事業所選択(β版) を中止");
            await _msgBox.Error("認証情報からユーザID (oid) を取得できませんでした。", "エラー");
            return null;
        }

        // oid は Entra オブジェクト ID（GUID）。
        // 不正値を UserId.FromRaw（GUID 想定）に渡すと例外で落ちるため、
        // エラーダイアログを出して処理を止める。
        if (!Guid.TryParse(userId, out _))
        {
            _logger.LogWarning("oid claim が GUID 形式ではない");
            _logger.LogDebug("GUID 形式でない oid claim: {UserId}", userId);
            await _msgBox.Error("認証情報のユーザID (oid) が想定外の形式です。", "エラー");
            return null;
        }

        // 参照元オフィス一覧を取得
        IReadOnlyList<GallenoDto> offices;
        try
        {
            // Any exception from the fetch ends the selection with null after logging and an error
            // box, and the dialog is never opened.
            offices = await _gallenoClient.GetPermittedGallenoAsync(UserId.FromRaw(userId));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "CustomerDb からの事業所一覧取得に失敗");
            await _msgBox.Error("事業所一覧の取得に失敗しました。\n詳細はログを確認してください。", "エラー");
            return null;
        }
        _logger.LogDebug("OfficeCount={OfficeCount}", offices.Count);

        // 保存済みの選択 Seq から該当 GallenoDto を in-memory 解決して初期選択に渡す。
        // 一致する GallenoDto が無ければ null を渡し、ダイアログ側に任せる。
        GallenoDto? initial = _selectedGallenoSeq.SelectedGallenoSeq is int s
            ? offices.FirstOrDefault(o => o.Seq == GallenoSeq.FromRaw(s))
            : null;

        // 共通部品のオフィス選択ダイアログへ委譲する。
        // ダイアログ表示中に本体からクローズ要求が入ったら、表示中のダイアログを自己クローズする。
        // IDialogReference は表示時に受け取り、まだ無い場合は Close をスキップする。
        IDialogReference? dialogRef = null;
        // The handler is attached before the dialog is shown and removed in finally, so it is
        // detached whether the dialog returns or throws. A close request that arrives before the
        // reference callback has run finds dialogRef null and does nothing.
        _selectRequest.CloseActiveRequested += OnCloseActiveRequested;
        GallenoDto? res;
        try
        {
            // The reload lambda captures userId and queries CustomerDb again each time it is
            // invoked. The callback stores the dialog reference in the local that
            // OnCloseActiveRequested reads. An exception from the dialog call is not caught here
            // and reaches the caller.
            res = await _dialogService.ShowOfficeSelectDialogAsync(
                offices,
                initial,
                Title,
                true,
                () => _gallenoClient.GetPermittedGallenoAsync(UserId.FromRaw(userId)),
                NavigateToNewOfficeAsync,
                true,
                false,
                OfficeSelectSystem.Migration,
                d => dialogRef = d,
                true);
        }
        finally
        {
            _selectRequest.CloseActiveRequested -= OnCloseActiveRequested;
        }

        if (res is not null)
        {
            // Only a non-null result is saved, storing Seq as an int together with the name and
            // the code value; otherwise the stored selection is left as it was.
            _selectedGallenoSeq.SetSelectedGallenoSeq((int)res.Seq, res.Name, res.Code.Value);
            _logger.LogInformation(
                "選択された事業所Seq(β版) を更新 Seq={Seq}", res.Seq);
        }

        return res;

        // This local function runs only through the event and closes the shown dialog with a
        // cancel result.
        void OnCloseActiveRequested()
        {
            // 表示中のダイアログをキャンセルとして閉じる。
            dialogRef?.Close(MudBlazor.DialogResult.Cancel());
        }
    }

    // 「新規作成」ボタン押下時に事業所一覧メニュー（OfficeListMenuId）を起動する。
    private async Task NavigateToNewOfficeAsync()
    {
        // The menu is looked up in the static MenuItems.Items list by exact MenuId. If it is
        // absent, an error box naming NSJ100 is shown, and nothing is flagged or launched.
        var item = MenuItems.Items.FirstOrDefault(i => i.MenuId == OfficeListMenuId);
        if (item is null)
        {
            _logger.LogWarning("{MenuId} メニュー項目が見つからないため新規作成遷移を中止", OfficeListMenuId);
            await _msgBox.Error(MsgText.AppLaunchFailed("NSJ100"), "エラー");
            return;
        }

        _logger.LogInformation(
            "事業所(β版) の新規作成のため {MenuId} へ遷移", OfficeListMenuId);

        // 新規作成遷移インテントを立ててから起動する
        _officeCreateIntent.RequestCreate();
        // GALLENO_NSJ100 is not one of ArgumentResolver's registered overrides.
        var target = LaunchTarget.FromMenuItem(item, _argumentResolver);
        await _launchService.LaunchAsync(target);
    }
}
