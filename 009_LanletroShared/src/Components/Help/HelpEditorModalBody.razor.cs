/*
 * Dialog body for viewing and changing the stored versions of one help entry, identified by page
 * ID and help key. The parameters are copied into private fields at start, and when an existing
 * entry is opened its version list is fetched once. Save, delete and restore each check and set a
 * shared busy flag, so only one remote call runs at a time, and they send the trimmed keys to the
 * debug client. After a successful change, AfterMutationAsync refetches the list and forces the
 * help service to reload the page's help. Every path reports its result through the shared status
 * text and severity.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lanletro.Shared.Help;
using Lanletro.Shared.Navigation;

namespace Lanletro.Shared.Components.Help;

/// <summary>DebugTools から開くヘルプ編集ダイアログ (db_ns_system)。</summary>
public partial class HelpEditorModalBody : ComponentBase
{
    /// <summary>新規登録: ページID・ヘルプキーは手入力 (編集時は変更不可)。</summary>
    [Parameter] public bool IsNew { get; set; }
    /// <summary>
    /// Read only once, in OnInitializedAsync, into _pageId and _helpKey. Later edits to those
    /// fields are not written back here.
    /// </summary>
    [Parameter] public string PageId { get; set; } = string.Empty;
    [Parameter] public string HelpKey { get; set; } = string.Empty;

    private string _pageId = string.Empty;
    private string _helpKey = string.Empty;

    /// <summary>
    /// Set before a remote call and cleared in a finally block. LoadVersionsAsync, SaveAsync,
    /// DeleteAsync and RestoreAsync return at once while it is set, without changing the status.
    /// </summary>
    private bool _busy;
    private string? _status;
    private bool _showForm;

    /// <summary>編集中の連番 (null なら新規追加)。</summary>
    private int? _editingSeq;

    /// <summary>キー検証: 編集用エンドポイントのパス衝突を避けるため '/' は禁止。</summary>
    private const string KeySlashError = "ヘルプキーに '/' は使えません (編集用エンドポイントのパスが割れて 404 になります)。階層の区切りは '_' を使ってください。";

    private const string ContentLabel = "内容 (改行保持・書式なし / リンクは [表示文言](リンク先))";
    private const string ContentHelperText = "リンク先は https:// または http:// の URL か、HELP フォルダ直下のファイル名 (pdf / html / htm / txt)。1 つのリンクは 1 行の中で完結させる。それ以外はリンクにならず、書いた文字がそのまま表示される。";
    private List<HelpVersion> _versions = new();

    // フォーム (DisplayType=1 表示領域系 / 2・3 リンク系)
    private Severity _statusSeverity = Severity.Info;
    /// <summary>
    /// Code "1" uses Content and the modal size. Codes "2" and "3" use LinkUrl (see TypeLabel).
    /// </summary>
    private string _dispType = "1";
    private string? _subject;
    private string? _content;
    private string? _linkUrl;
    private string? _modalWidth;
    private string? _modalHeight;
    /// <summary>
    /// Raw text typed by the user, parsed only in SaveAsync. Empty text means no date.
    /// </summary>
    private string _publishText = string.Empty;
    private string _endText = string.Empty;
    private int? _sortOrder;
    private bool _active = true;
    private string? _remark;

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private IHelpDebugClient DebugClient { get; set; } = default!;
    [Inject] private IHelpService HelpService { get; set; } = default!;
    [Inject] private IAuthService Auth { get; set; } = default!;

    /// <summary>新規登録ダイアログで開いた直後に取得が走らないよう、指定があれば 1 回だけ読む。</summary>
    protected override async Task OnInitializedAsync()
    {
        _pageId = PageId;
        _helpKey = HelpKey;

        // New-entry dialogs and blank keys skip the fetch, so the list stays empty until something
        // else loads it.
        if (!IsNew && !string.IsNullOrWhiteSpace(_pageId) && !string.IsNullOrWhiteSpace(_helpKey))
        {
            await LoadVersionsAsync();
        }
    }

    // ---- 取得 ----

    private async Task LoadVersionsAsync()
    {
        if (_busy) { return; }
        // ページID・ヘルプキーのどちらかに '/' が混じると編集用エンドポイントのパスが割れる。
        if (_helpKey.Contains('/') || _pageId.Contains('/'))
        {
            // Checked before _busy is set, so a rejected key never reaches the client.
            SetStatus(KeySlashError, Severity.Warning);
            return;
        }

        _busy = true;
        try
        {
            await FetchVersionsAsync();
            SetStatus($"{_versions.Count} 件取得しました。", Severity.Info);
        }
        catch (Exception ex)
        {
            SetStatus("取得に失敗: " + ex.Message, Severity.Error);
        }
        finally { _busy = false; }
    }

    private async Task FetchVersionsAsync()
    {
        // _versions is replaced only when the call returns. If it throws, the previous list stays
        // on screen.
        var versions = await DebugClient.GetVersionsAsync(_pageId.Trim(), _helpKey.Trim());
        _versions = versions.ToList();
    }

    /// <summary>変更 (登録/編集/論理削除/復元) が成功した操作の後でだけ呼ぶ: 一覧を再取得し、ヘルプも読み直す。</summary>
    private async Task AfterMutationAsync(string successMessage)
    {
        try
        {
            await FetchVersionsAsync();
            // force: true makes the page's displayed help pick up the change instead of keeping
            // what was loaded earlier.
            await HelpService.LoadAsync(_pageId.Trim(), force: true);
            SetStatus(successMessage, Severity.Success);
        }
        catch (Exception ex)
        {
            // The change itself already succeeded, so this is a warning that keeps the success
            // text, not an error.
            SetStatus(successMessage + " ただし一覧の再取得に失敗しました: " + ex.Message, Severity.Warning);
        }
    }

    // ---- フォーム ----

    private void BeginAdd()
    {
        _editingSeq = null;
        _dispType = "1";
        _subject = null; _content = null; _linkUrl = null; _modalWidth = null; _modalHeight = null;
        // A new version defaults to publishing from the current local time, to the minute. An
        // empty end text means no end date.
        _publishText = DateTime.Now.ToString("yyyy/MM/dd HH:mm");
        _endText = string.Empty;
        _sortOrder = null;
        _active = true;
        _remark = null;
        _showForm = true;
    }

    private void BeginEdit(HelpVersion v)
    {
        _editingSeq = v.Seq;
        // A stored empty or null display type opens as "1".
        _dispType = string.IsNullOrEmpty(v.DisplayType) ? "1" : v.DisplayType;
        _subject = v.Subject;
        _content = v.Content;
        _linkUrl = v.LinkUrl;
        _modalWidth = v.ModalWidth;
        _modalHeight = v.ModalHeight;
        _publishText = v.PublishAt?.ToString("yyyy/MM/dd HH:mm") ?? string.Empty;
        _endText = v.EndAt?.ToString("yyyy/MM/dd HH:mm") ?? string.Empty;
        _sortOrder = v.SortOrder;
        // Only the exact value "1" counts as active. Any other value, including null, unchecks the
        // box.
        _active = v.ActiveFlag == "1";
        _remark = v.Remark;
        _showForm = true;
    }

    private async Task SaveAsync()
    {
        if (_busy) { return; }
        if (string.IsNullOrWhiteSpace(_pageId) || string.IsNullOrWhiteSpace(_helpKey))
        {
            SetStatus("ページID・ヘルプキーは必須です。", Severity.Warning);
            return;
        }
        if (_helpKey.Contains('/') || _pageId.Contains('/'))
        {
            SetStatus(KeySlashError, Severity.Warning);
            return;
        }
        // The order of checks is: required keys, slash, publish date, end date. The first failure
        // sets a warning and returns before _busy is set.
        if (!TryParseDate(_publishText, out var publishAt))
        {
            SetStatus("公開日時の書式が不正です (yyyy/MM/dd HH:mm)。", Severity.Warning);
            return;
        }
        if (!TryParseDate(_endText, out var endAt))
        {
            SetStatus("終了日時の書式が不正です (yyyy/MM/dd HH:mm)。", Severity.Warning);
            return;
        }

        _busy = true;
        try
        {
            // Seq is null for a new entry. Fields that do not belong to the chosen type are sent
            // as null, so switching an entry from "1" to "2" clears its Content and modal size on
            // save.
            var request = new HelpUpsertRequest
            {
                PageId = _pageId.Trim(),
                HelpKey = _helpKey.Trim(),
                Seq = _editingSeq,
                DisplayType = _dispType,
                Subject = _subject,
                Content = _dispType == "1" ? _content : null,
                LinkUrl = _dispType == "1" ? null : _linkUrl,
                ModalWidth = _dispType == "1" ? _modalWidth : null,
                ModalHeight = _dispType == "1" ? _modalHeight : null,
                PublishAt = publishAt,
                EndAt = endAt,
                Remark = _remark,
                SortOrder = _sortOrder,
                ActiveFlag = _active ? "1" : "0",
                OperatorId = await GetOidAsync(),
            };
            var seq = await DebugClient.UpsertAsync(request);
            // 本文に許可外のファイル/URL があれば、保存後にそのことを知らせる (保存自体は止めない)。
            var linkStat = LinkSummaryText();
            // The form is hidden before the refetch, so a refetch failure still leaves the form
            // closed.
            _showForm = false;
            await AfterMutationAsync($"保存しました (連番 {seq})。{linkStat}");
        }
        catch (Exception ex)
        {
            SetStatus("保存に失敗: " + ex.Message, Severity.Error);
        }
        finally { _busy = false; }
    }

    /// <summary>本文のリンクを解析して件数の要約を返す。① 以外は空。</summary>
    private string LinkSummaryText()
    {
        if (_dispType != "1") { return string.Empty; }
        var s = HelpContentLinkParser.Summarize(_content);
        return s.Total == 0 ? string.Empty : $" リンク {s.Total} 件を検出 / うち {s.Rejected} 件は許可外です。";
    }

    private async Task DeleteAsync(HelpVersion v)
    {
        if (_busy) { return; }
        _busy = true;
        try
        {
            // The version is chosen by the row's Seq, while the page and key come from the
            // dialog's fields.
            await DebugClient.DeleteAsync(new HelpMutateRequest
            {
                PageId = _pageId.Trim(), HelpKey = _helpKey.Trim(), Seq = v.Seq, OperatorId = await GetOidAsync(),
            });
            await AfterMutationAsync($"連番 {v.Seq} を論理削除しました。");
        }
        catch (Exception ex)
        {
            SetStatus("削除に失敗: " + ex.Message, Severity.Error);
        }
        finally { _busy = false; }
    }

    private async Task RestoreAsync(HelpVersion v)
    {
        if (_busy) { return; }
        _busy = true;
        try
        {
            await DebugClient.RestoreAsync(new HelpMutateRequest
            {
                PageId = _pageId.Trim(), HelpKey = _helpKey.Trim(), Seq = v.Seq, OperatorId = await GetOidAsync(),
            });
            await AfterMutationAsync($"連番 {v.Seq} の削除を取り消しました。");
        }
        catch (Exception ex)
        {
            SetStatus("取り消しに失敗: " + ex.Message, Severity.Error);
        }
        finally { _busy = false; }
    }

    /// <summary>
    /// Closes the dialog through Cancel, without returning a result.
    /// </summary>
    private void Close() => MudDialog.Cancel();

    // ---- ヘルパー ----

    private async Task<string?> GetOidAsync()
    {
        // Any failure, or a missing "oid" claim, yields null. The request then goes out without an
        // operator ID instead of aborting.
        try
        {
            var claims = await Auth.GetClaimsAsync();
            return claims.TryGetValue("oid", out var oid) ? oid : null;
        }
        catch { return null; }
    }

    private void SetStatus(string msg, Severity sev) { _status = msg; _statusSeverity = sev; }

    /// <summary>
    /// DateTime.TryParse uses the current culture, so it accepts formats other than yyyy/MM/dd
    /// HH:mm. Whitespace gives true with null, and text such as "abc" gives false.
    /// </summary>
    private static bool TryParseDate(string? text, out DateTime? value)
    {
        value = null;
        if (string.IsNullOrWhiteSpace(text)) { return true; } // 未入力 = null
        if (DateTime.TryParse(text, out var parsed)) { value = parsed; return true; }
        return false;
    }

    /// <summary>
    /// A null date is shown as "-".
    /// </summary>
    private static string Fmt(DateTime? dt) => dt?.ToString("yyyy/MM/dd HH:mm") ?? "-";

    /// <summary>
    /// Unknown codes are shown as they are, and null is shown as "-".
    /// </summary>
    private static string TypeLabel(string? t) => t switch
    {
        "1" => "①モーダル",
        "2" => "②URL",
        "3" => "③ファイル",
        _ => t ?? "-",
    };
}
