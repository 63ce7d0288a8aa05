/*
 * A dialog for editing permission grants between users and offices. It loads enabled users and all
 * offices, then loads the grants for the chosen subject (a user or an office) into _server and
 * copies them into _desired, which the checkboxes edit. HasChanges compares the two sets.
 * Switching subject or mode, or closing, asks before discarding changes. Saving either sends the
 * added and removed keys to ApplyAsync, or in StashMode returns a per-user grant/revoke dictionary
 * as the dialog result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Galleno;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Users;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Components.Galleno;

/// <summary>
/// 事業所権限設定（利用者 × 事業所）。左で対象（利用者 / 事業所）を選び、右の相手側一覧のチェックで権限を付け外しする。
/// <para>通常は「保存」で差分を IGallenoAuthorityClient.ApplyAsync へ送る。
/// StashMode（事業所の登録・更新画面）では送らず、サーバの状態との差分（利用者 → 付与 true / 解除 false）を
/// DialogResult.Ok で返し、呼び出し側が事業所の保存時にまとめて反映する。</para>
/// </summary>
public partial class GallenoPermissionDialog : ComponentBase
{
    /// <summary>
    /// Closed with a result by SaveAsync in StashMode, and cancelled by CloseAsync.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    /// <summary>
    /// Ignored when LockToGallenoMode or SingleGallenoMode forces the office view.
    /// </summary>
    [Parameter] public GallenoPermissionMode StartMode { get; set; }
    [Parameter] public UserId? InitialUserId { get; set; }
    /// <summary>利用者 1 人に固定する（左の一覧と切り口の切替を出さない）。</summary>
    [Parameter] public bool SingleUserMode { get; set; }
    /// <summary>
    /// Also supplies the office SEQ that StashMode uses when it overlays InitialPending.
    /// </summary>
    [Parameter] public GallenoSeq? InitialGallenoSeq { get; set; }
    /// <summary>事業所単位の切り口に固定する。</summary>
    [Parameter] public bool LockToGallenoMode { get; set; }
    /// <summary>事業所 1 件に固定する（左の一覧と切り口の切替を出さない）。</summary>
    [Parameter] public bool SingleGallenoMode { get; set; }
    /// <summary>反映せず差分を返す。</summary>
    [Parameter] public bool StashMode { get; set; }
    /// <summary>一覧にない（未保存の）事業所の表示用コード・名称。</summary>
    [Parameter] public string? SyntheticOfficeCode { get; set; }
    /// <summary>
    /// Used by SubjectTitle only when the selected SEQ is not in the loaded office list.
    /// </summary>
    [Parameter] public string? SyntheticOfficeName { get; set; }
    /// <summary>前回この画面で返した差分（StashMode）。</summary>
    [Parameter] public IReadOnlyDictionary<UserId, bool>? InitialPending { get; set; }
    /// <summary>
    /// Only written to the log when the initial load fails.
    /// </summary>
    [Parameter] public GallenoPermissionEntryPoint EntryPoint { get; set; }

    [Inject] private IGallenoAuthorityClient Authority { get; set; } = default!;
    [Inject] private IUserDirectoryClient UserDirectory { get; set; } = default!;
    [Inject] private ICustomerDbGallenoClient Gallenos { get; set; } = default!;
    [Inject] private ISnackbarService Snackbar { get; set; } = default!;
    [Inject] private IMessageBoxService MsgBox { get; set; } = default!;
    [Inject] private ILogger<GallenoPermissionDialog> Logger { get; set; } = default!;

    /// <summary>
    /// The subject name passed to every snackbar message.
    /// </summary>
    private const string Target = "事業所権限";

    private GallenoPermissionMode _mode;
    /// <summary>
    /// Holds enabled accounts only, sorted by display name.
    /// </summary>
    private IReadOnlyList<DirectoryUserDto> _users = [];
    private IReadOnlyList<GallenoDto> _offices = [];
    /// <summary>
    /// Only one of the two subject fields is read at a time, depending on _mode.
    /// </summary>
    private UserId? _subjectUser;
    private GallenoSeq? _subjectSeq;
    /// <summary>選んだ対象についてサーバにある権限。</summary>
    private HashSet<GallenoAuthorityKey> _server = [];
    /// <summary>画面のチェック状態。</summary>
    private HashSet<GallenoAuthorityKey> _desired = [];
    private string _keyword = "";
    /// <summary>
    /// Starts true so the first render shows loading until OnInitializedAsync finishes.
    /// </summary>
    private bool _loading = true;
    private bool _saving;

    private bool ShowModeSwitch => !LockToGallenoMode && !SingleUserMode && !SingleGallenoMode;
    private bool ShowSubjectList => _mode == GallenoPermissionMode.User ? !SingleUserMode : !SingleGallenoMode;
    /// <summary>
    /// Set equality, so checking and then unchecking the same box returns to no changes.
    /// </summary>
    private bool HasChanges => !_server.SetEquals(_desired);
    private bool HasSubject => _mode == GallenoPermissionMode.User ? _subjectUser is not null : _subjectSeq is not null;

    protected override async Task OnInitializedAsync()
    {
        // The office view is forced by either lock; otherwise StartMode applies.
        _mode = LockToGallenoMode || SingleGallenoMode ? GallenoPermissionMode.Galleno : StartMode;
        _subjectUser = InitialUserId;
        _subjectSeq = InitialGallenoSeq;
        // Any failure is logged and reported, and _loading is cleared in every case. Lists loaded
        // before the failure stay.
        try
        {
            _users = (await UserDirectory.GetUsersAsync()).Where(u => u.AccountEnabled).OrderBy(u => u.DisplayName).ToList();
            _offices = await Gallenos.GetAllGallenoAsync();
            await LoadSubjectAsync();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "事業所権限設定の読込に失敗しました EntryPoint={EntryPoint}", EntryPoint);
            Snackbar.ErrorLoadFailedFor(Target);
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>選んだ対象の権限をサーバから読み、StashMode なら前回の差分を重ねる。</summary>
    private async Task LoadSubjectAsync()
    {
        // The grant set is built fully before _server and _desired are replaced, so a failing call
        // leaves the old sets in place.
        var server = new HashSet<GallenoAuthorityKey>();
        if (_mode == GallenoPermissionMode.User && _subjectUser is { } user)
        {
            foreach (var seq in await Authority.GetGrantedGallenoSeqsByUserAsync(user))
            {
                server.Add(new GallenoAuthorityKey(user, seq));
            }
        }
        else if (_mode == GallenoPermissionMode.Galleno && _subjectSeq is { } office && office.Value > 0)
        {
            // A new office (no SEQ yet) has no grants on the server.
            foreach (var id in await Authority.GetGrantedUserIdsByGallenoAsync(office))
            {
                server.Add(new GallenoAuthorityKey(id, office));
            }
        }

        _server = server;
        // _desired starts as a copy, so edits never touch _server.
        _desired = new HashSet<GallenoAuthorityKey>(server);
        // The overlay runs whenever an office SEQ is set. For example, server {A}, pending
        // {A:false, B:true} gives desired {B}.
        if (StashMode && InitialPending is not null && _subjectSeq is { } stashSeq)
        {
            foreach (var (pendingUser, granted) in InitialPending)
            {
                var key = new GallenoAuthorityKey(pendingUser, stashSeq);
                if (granted) _desired.Add(key); else _desired.Remove(key);
            }
        }
    }

    /// <summary>
    /// Returns true without asking in StashMode or when nothing changed; otherwise it asks the user
    /// to confirm discarding.
    /// </summary>
    private async Task<bool> ConfirmLeaveAsync() => StashMode || !HasChanges || await MsgBox.ConfirmDiscardChanges();

    private async Task SwitchModeAsync(GallenoPermissionMode mode)
    {
        // Choosing the current mode, or declining the discard, changes nothing.
        if (mode == _mode || !await ConfirmLeaveAsync()) return;
        _mode = mode;
        // The search text is cleared because it filtered the other side's rows.
        _keyword = "";
        await ReloadAsync();
    }

    private async Task SelectUserAsync(UserId user)
    {
        if (_subjectUser == user || !await ConfirmLeaveAsync()) return;
        _subjectUser = user;
        await ReloadAsync();
    }

    private async Task SelectOfficeAsync(GallenoSeq seq)
    {
        if (_subjectSeq == seq || !await ConfirmLeaveAsync()) return;
        _subjectSeq = seq;
        await ReloadAsync();
    }

    /// <summary>
    /// Wraps LoadSubjectAsync with the same logging and snackbar handling as the initial load, but
    /// keeps the loaded user and office lists.
    /// </summary>
    private async Task ReloadAsync()
    {
        _loading = true;
        try
        {
            await LoadSubjectAsync();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "事業所権限の取得に失敗しました");
            Snackbar.ErrorLoadFailedFor(Target);
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>右の一覧の 1 行（相手側）と、その権限キー。</summary>
    private IEnumerable<(GallenoAuthorityKey Key, string Code, string Name)> Rows()
    {
        // A trimmed empty keyword keeps every row.
        var keyword = _keyword.Trim();
        // The user view lists one row per office (code and name); the office view lists one row
        // per user (mail and display name). With no subject there are no rows.
        IEnumerable<(GallenoAuthorityKey, string, string)> rows = _mode == GallenoPermissionMode.User
            ? _subjectUser is { } user
                ? _offices.Select(o => (new GallenoAuthorityKey(user, o.Seq), o.Code.ToString(), o.Name))
                : []
            : _subjectSeq is { } seq
                ? _users.Select(u => (new GallenoAuthorityKey(u.UserId, seq), u.Mail, u.DisplayName))
                : [];
        // Case-insensitive match against either the code or mail column, or the name column.
        return rows.Where(r => keyword.Length == 0 || r.Item2.Contains(keyword, StringComparison.OrdinalIgnoreCase)
                                                   || r.Item3.Contains(keyword, StringComparison.OrdinalIgnoreCase));
    }

    private void SetGranted(GallenoAuthorityKey key, bool granted)
    {
        if (granted) _desired.Add(key); else _desired.Remove(key);
    }

    /// <summary>
    /// Returns an empty string when the selected user is not in the list. An unknown office falls
    /// back to the synthetic code and name.
    /// </summary>
    private string SubjectTitle()
    {
        if (_mode == GallenoPermissionMode.User)
        {
            var user = _users.FirstOrDefault(u => u.UserId == _subjectUser);
            return user is null ? "" : $"{user.DisplayName}（{user.Mail}）";
        }

        var office = _offices.FirstOrDefault(o => o.Seq == _subjectSeq);
        return office is not null
            ? $"{office.Code} {office.Name}"
            : $"{SyntheticOfficeCode} {SyntheticOfficeName}".Trim();
    }

    private async Task SaveAsync()
    {
        if (StashMode)
        {
            // Only the users whose check differs from the server are handed back.
            var pending = _desired.Except(_server).Select(k => (k.UserId, true))
                .Concat(_server.Except(_desired).Select(k => (k.UserId, false)))
                .ToDictionary(p => p.Item1, p => p.Item2);
            MudDialog.Close(DialogResult.Ok<IReadOnlyDictionary<UserId, bool>>(pending));
            return;
        }

        // With no differences the server is not called.
        if (!HasChanges)
        {
            Snackbar.NoChanges();
            return;
        }

        _saving = true;
        try
        {
            // Sends additions first and removals second, both computed from the two sets.
            await Authority.ApplyAsync(_desired.Except(_server).ToList(), _server.Except(_desired).ToList());
            // After success the saved state becomes the baseline, so HasChanges turns false. On
            // failure both sets stay as they were and the user can save again.
            _server = new HashSet<GallenoAuthorityKey>(_desired);
            Snackbar.SavedFor(Target);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "事業所権限の反映に失敗しました");
            Snackbar.ErrorSaveFailedFor(Target);
        }
        finally
        {
            _saving = false;
        }
    }

    private async Task CloseAsync()
    {
        // Declining the discard keeps the dialog open.
        if (!await ConfirmLeaveAsync()) return;
        MudDialog.Cancel();
    }
}
