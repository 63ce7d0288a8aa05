/*
 * Implements IUsageLog with empty bodies, so page views, menu clicks, office selection,
 * permission, account, memo, notice and migration events are accepted and dropped. It can be
 * registered where UsageLog's structured Information lines are not wanted, and callers need no
 * null checks.
 */
using Lanletro.Shared.Components.Galleno;
using Lanletro.Shared.Enums;

namespace Lanletro.Shared.Diagnostics;

/// <summary>何も記録しない利用ログ。</summary>
public sealed class NullUsageLog : IUsageLog
{
  public void PageView(string domain, string menuId)
  {
  }

  public void MenuClick(MenuClickSource source, string menuId)
  {
  }

  /// <summary>
  /// The optional outcome and changed count keep the same defaults as UsageLog, so calls compile
  /// identically against either implementation.
  /// </summary>
  public void PageAction(
    string menuId,
    PageActionKind action,
    ActionOutcome outcome = ActionOutcome.Success,
    int? changed = null)
  {
  }

  public void FilterApplied(string menuId, string filters)
  {
  }

  public void SearchUsed(string menuId)
  {
  }

  public void NavTransition(NavTransitionKind kind, string target, NavTransitionResult result)
  {
  }

  public void OfficeSelectOpen(OfficeSelectSource source)
  {
  }

  public void OfficeSelectResult(OfficeSelectSource source, OfficeSelectResultKind result)
  {
  }

  public void OfficeNotSelected(string menuId)
  {
  }

  public void LegacyOfficeSelectOpen(LegacyOfficeSelectSource source)
  {
  }

  public void LegacyOfficeSelectResult(LegacyOfficeSelectSource source, OfficeSelectResultKind result)
  {
  }

  public void PermissionOpen(GallenoPermissionEntryPoint entryPoint, GallenoPermissionMode mode)
  {
  }

  public void PermissionSave(GallenoPermissionMode mode, ActionOutcome outcome, int? changed = null)
  {
  }

  public void PermissionBulkToggle(GallenoPermissionMode mode, PermissionBulkOp op)
  {
  }

  public void AccountAction(AccountActionKind action, int count, ActionOutcome outcome)
  {
  }

  /// <summary>
  /// The optional saveKind and scope are ignored here, whereas UsageLog picks a template based on
  /// them.
  /// </summary>
  public void MemoAction(
      MemoActionKind action,
      HomeFeatureSource source,
      MemoSaveKind? saveKind = null,
      string? scope = null)
  {
  }

  public void NoticeAction(NoticeActionKind action, HomeFeatureSource source)
  {
  }

  public void MigrationAction(MigrationPhase phase, MigrationOutcome outcome, bool? isAdmin)
  {
  }
}
