/*
 * Writes each usage event as one Information-level structured log line, using a fixed template per
 * event that pairs a Japanese label with the English event name and named properties. Optional
 * values are handled by choosing a template that leaves the property out, so Changed, SaveKind and
 * Scope appear only when they are supplied, never as null. Admin is always written as one of three
 * fixed tokens.
 */
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Components.Galleno;
using Lanletro.Shared.Enums;

namespace Lanletro.Shared.Diagnostics;

/// <summary>
/// 操作系行を <see cref="LogLevel.Information"/> の構造化ログで書く詳細実装。
/// </summary>
public sealed class UsageLog : IUsageLog
{
  /// <summary>
  /// Every event goes through this logger at Information level, so filtering this category below
  /// Information suppresses all usage lines.
  /// </summary>
  private readonly ILogger<UsageLog> _logger;

  public UsageLog(ILogger<UsageLog> logger) => _logger = logger;

  /// <inheritdoc />
  public void PageView(string domain, string menuId)
    => _logger.LogInformation(
      "ページ表示 PageView Domain={Domain} MenuId={MenuId}",
      domain,
      menuId);

  /// <inheritdoc />
  public void MenuClick(MenuClickSource source, string menuId)
    => _logger.LogInformation(
      "メニュー項目クリック Source={Source} MenuId={MenuId}",
      source,
      menuId);

  /// <inheritdoc />
  public void PageAction(
      string menuId,
      PageActionKind action,
      ActionOutcome outcome = ActionOutcome.Success,
      int? changed = null)
  {
    // When a count is given it is logged as Changed, so changed 3 adds Changed=3. A null count
    // drops the property instead of logging an empty value. The return keeps each call to exactly
    // one line.
    if (changed is int count)
    {
      _logger.LogInformation(
        "ページ操作 PageAction MenuId={MenuId} Action={Action} Outcome={Outcome} Changed={Changed}",
        menuId,
        action,
        outcome,
        count);
      return;
    }

    // Without a count the line carries only MenuId, Action and Outcome. Outcome is Success when
    // the caller omits it.
    _logger.LogInformation(
      "ページ操作 PageAction MenuId={MenuId} Action={Action} Outcome={Outcome}",
      menuId,
      action,
      outcome);
  }

  /// <inheritdoc />
  public void FilterApplied(string menuId, string filters)
    => _logger.LogInformation(
      "フィルタ適用 FilterApplied MenuId={MenuId} Filters={Filters}",
      menuId,
      filters);

  /// <inheritdoc />
  public void SearchUsed(string menuId)
    => _logger.LogInformation(
      "検索バー使用 SearchUsed MenuId={MenuId}",
      menuId);

  /// <inheritdoc />
  public void NavTransition(NavTransitionKind kind, string target, NavTransitionResult result)
    => _logger.LogInformation(
      "画面遷移 NavTransition Kind={Kind} Target={Target} Result={Result}",
      kind,
      target,
      result);

  /// <inheritdoc />
  public void OfficeSelectOpen(OfficeSelectSource source)
    => _logger.LogInformation(
      "事業所選択起動 OfficeSelectOpen Source={Source}",
      source);

  /// <inheritdoc />
  public void OfficeSelectResult(OfficeSelectSource source, OfficeSelectResultKind result)
    => _logger.LogInformation(
      "事業所選択結果 OfficeSelectResult Source={Source} Result={Result}",
      source,
      result);

  /// <inheritdoc />
  public void OfficeNotSelected(string menuId)
    => _logger.LogInformation(
      "事業所未選択侵入 OfficeNotSelected MenuId={MenuId}",
      menuId);

  /// <inheritdoc />
  public void LegacyOfficeSelectOpen(LegacyOfficeSelectSource source)
    => _logger.LogInformation(
      "事業所選択起動 LegacyOfficeSelectOpen Source={Source}",
      source);

  /// <inheritdoc />
  public void LegacyOfficeSelectResult(LegacyOfficeSelectSource source, OfficeSelectResultKind result)
    => _logger.LogInformation(
      "事業所選択結果 LegacyOfficeSelectResult Source={Source} Result={Result}",
      source,
      result);

  /// <inheritdoc />
  public void PermissionOpen(GallenoPermissionEntryPoint entryPoint, GallenoPermissionMode mode)
    => _logger.LogInformation(
      "事業所権限設定起動 PermissionOpen EntryPoint={EntryPoint} Mode={Mode}",
      entryPoint,
      mode);

  /// <inheritdoc />
  public void PermissionSave(GallenoPermissionMode mode, ActionOutcome outcome, int? changed = null)
  {
    // Follows the same rule as PageAction: Changed appears only when a count was passed, so a null
    // count does not look like zero changes.
    if (changed is int count)
    {
      _logger.LogInformation(
        "事業所権限保存 PermissionSave Mode={Mode} Outcome={Outcome} Changed={Changed}",
        mode,
        outcome,
        count);
      return;
    }

    // Reached only when changed is null.
    _logger.LogInformation(
      "事業所権限保存 PermissionSave Mode={Mode} Outcome={Outcome}",
      mode,
      outcome);
  }

  /// <inheritdoc />
  public void PermissionBulkToggle(GallenoPermissionMode mode, PermissionBulkOp op)
    => _logger.LogInformation(
      "事業所権限一括切替 PermissionBulkToggle Mode={Mode} Op={Op}",
      mode,
      op);

  /// <inheritdoc />
  public void AccountAction(AccountActionKind action, int count, ActionOutcome outcome)
    => _logger.LogInformation(
      "アカウント操作 AccountAction Action={Action} Count={Count} Outcome={Outcome}",
      action,
      count,
      outcome);

  /// <inheritdoc />
  public void MemoAction(
      MemoActionKind action,
      HomeFeatureSource source,
      MemoSaveKind? saveKind = null,
      string? scope = null)
  {
    // Four templates cover the combinations: saveKind and scope together, saveKind only, scope
    // only, and neither. Scope is always written inside quotes.
    if (saveKind is { } kind && scope is not null)
    {
      _logger.LogInformation(
        "メモ操作 MemoAction Action={Action} Source={Source} SaveKind={SaveKind} Scope=\"{Scope}\"",
        action,
        source,
        kind,
        scope);
      return;
    }

    // Reached only when scope is null, so this line omits Scope.
    if (saveKind is { } kindOnly)
    {
      _logger.LogInformation(
        "メモ操作 MemoAction Action={Action} Source={Source} SaveKind={SaveKind}",
        action,
        source,
        kindOnly);
      return;
    }

    // An empty string still takes this branch, because only null counts as absent for scope.
    if (scope is not null)
    {
      _logger.LogInformation(
        "メモ操作 MemoAction Action={Action} Source={Source} Scope=\"{Scope}\"",
        action,
        source,
        scope);
      return;
    }

    // Neither optional value was given, so a call such as MemoAction(action, source) logs just
    // Action and Source.
    _logger.LogInformation(
      "メモ操作 MemoAction Action={Action} Source={Source}",
      action,
      source);
  }

  /// <inheritdoc />
  public void NoticeAction(NoticeActionKind action, HomeFeatureSource source)
    => _logger.LogInformation(
      "お知らせ操作 NoticeAction Action={Action} Source={Source}",
      action,
      source);

  /// <inheritdoc />
  public void MigrationAction(MigrationPhase phase, MigrationOutcome outcome, bool? isAdmin)
  {
    // 管理者かどうかは Admin="Yes|No|Unknown" の固定形に畳む。
    _logger.LogInformation(
      "データ変換 MigrationAction Phase={Phase} Outcome={Outcome} Admin=\"{Admin}\"",
      phase,
      outcome,
      AdminToken(isAdmin));
  }

  /// <summary>
  /// A missing admin flag is written as Unknown rather than left empty, so every migration line
  /// carries a comparable Admin value.
  /// </summary>
  private static string AdminToken(bool? isAdmin)
    => isAdmin is { } v ? (v ? "Yes" : "No") : "Unknown";
}
