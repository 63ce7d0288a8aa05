/*
 * Defines the argument values for the IUsageLog events. They cover page actions and their
 * outcomes, where menus and office selection were opened, memo, notice and account operations, and
 * data migration phases and results. Several of these enums are declared with no members.
 */
namespace Lanletro.Shared.Enums;

// 利用ログ（IUsageLog / UsageLog）の引数。値の名前がそのままログに出る。

/// <summary>ページ操作の種類。</summary>
public enum PageActionKind
{
    /// <summary>
    /// Save and BulkSave are separate values of the action passed to PageAction.
    /// </summary>
    Save,
    BulkSave,
    Delete,
    Import,
    Export,
    Print,
    /// <summary>モードの出入り。</summary>
    ModeInOut,
}

/// <summary>操作の結果。</summary>
public enum ActionOutcome
{
    /// <summary>
    /// Success is the outcome PageAction records when none is passed.
    /// </summary>
    Success,
    /// <summary>一括保存を反映した（件数は Changed）。</summary>
    Applied,
    /// <summary>入力・業務チェックで止めた。</summary>
    Invalid,
    /// <summary>重複などの競合。</summary>
    Conflict,
    /// <summary>利用者が取り消した。</summary>
    Cancelled,
    /// <summary>通信・例外などで失敗した。</summary>
    Failed,
}

/// <summary>メニュー項目をクリックした場所。</summary>
public enum MenuClickSource
{
    Menu,
    SideMenu,
    Accordion,
    DomainPage,
    Favorites,
}

/// <summary>次世代事業所選択を開いた場所。</summary>
public enum OfficeSelectSource
{
    /// <summary>
    /// Both values are shared by OfficeSelectOpen and OfficeSelectResult.
    /// </summary>
    Menu,
    NotSelectedSnackbar,
}

/// <summary>旧事業所選択を開いた場所。</summary>
public enum LegacyOfficeSelectSource
{
    /// <summary>
    /// Used by the legacy office select calls; their results reuse OfficeSelectResultKind.
    /// </summary>
    Header,
    AppStartup,
}

/// <summary>事業所選択の結果。</summary>
public enum OfficeSelectResultKind
{
    Selected,
    NoSelection,
    /// <summary>選択画面のハンドラが登録されていない。</summary>
    HandlerMissing,
}

/// <summary>メモの操作。</summary>
public enum MemoActionKind
{
    OpenNew,
    OpenExisting,
    Save,
    Delete,
    MoreList,
    FilterToggle,
    ColorChange,
}

/// <summary>HOME 機能の操作元。</summary>
public enum HomeFeatureSource
{
    /// <summary>
    /// Widget is the source MemoAction records when the caller omits it.
    /// </summary>
    Widget,
    Memo,
    MemoList,
}

/// <summary>メモ保存の種類。</summary>
public enum MemoSaveKind
{
    /// <summary>
    /// Passed to MemoAction as the optional saveKind, which is null when omitted.
    /// </summary>
    New,
    Update,
}

/// <summary>お知らせの操作。</summary>
public enum NoticeActionKind
{
    MoreClicked,
}

/// <summary>アカウント管理の操作。</summary>
public enum AccountActionKind
{
    /// <summary>
    /// AccountAction records one of these together with a count and an outcome.
    /// </summary>
    GrantAdmin,
    RevokeAdmin,
    EnableMfa,
    DisableMfa,
    GrantAllOffices,
    RevokeAllOffices,
    RemovePcRegistration,
    DeleteAccount,
}

/// <summary>画面遷移の種類（呼び出し元がまだない）。</summary>
public enum NavTransitionKind
{
}

/// <summary>画面遷移の結果（呼び出し元がまだない）。</summary>
public enum NavTransitionResult
{
}

/// <summary>事業所権限の一括切替（呼び出し元がまだない）。</summary>
public enum PermissionBulkOp
{
}

/// <summary>データ変換の段階。</summary>
public enum MigrationPhase
{
    /// <summary>開始確認。</summary>
    Start,
    /// <summary>Access の変換と送信。</summary>
    Upload,
    /// <summary>サーバでの取込。</summary>
    Import,
}

/// <summary>データ変換の結果。</summary>
public enum MigrationOutcome
{
    /// <summary>
    /// MigrationAction records one of these together with a MigrationPhase.
    /// </summary>
    Confirmed,
    Declined,
    Succeeded,
    Failed,
    Cancelled,
}
