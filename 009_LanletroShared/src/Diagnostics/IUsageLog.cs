/*
 * Declares one structured logging call per kind of user operation. Each call takes enum values
 * from the usage-log and permission enums, together with menu ids, filter text or counts.
 */
using Lanletro.Shared.Components.Galleno;
using Lanletro.Shared.Enums;

namespace Lanletro.Shared.Diagnostics;

/// <summary>
/// 利用ログ（操作の構造化ログ）。
/// </summary>
public interface IUsageLog
{
  void PageView(string domain, string menuId);

  void MenuClick(MenuClickSource source, string menuId);

  /// <summary>
  /// outcome defaults to Success and changed defaults to null, so a plain call records a successful
  /// action without a count.
  /// </summary>
  void PageAction(string menuId, PageActionKind action, ActionOutcome outcome = ActionOutcome.Success, int? changed = null);

  void FilterApplied(string menuId, string filters);

  void SearchUsed(string menuId);

  void NavTransition(NavTransitionKind kind, string target, NavTransitionResult result);

  void OfficeSelectOpen(OfficeSelectSource source);

  void OfficeSelectResult(OfficeSelectSource source, OfficeSelectResultKind result);

  void OfficeNotSelected(string menuId);

  void LegacyOfficeSelectOpen(LegacyOfficeSelectSource source);

  void LegacyOfficeSelectResult(LegacyOfficeSelectSource source, OfficeSelectResultKind result);

  void PermissionOpen(GallenoPermissionEntryPoint entryPoint, GallenoPermissionMode mode);

  void PermissionSave(GallenoPermissionMode mode, ActionOutcome outcome, int? changed = null);

  void PermissionBulkToggle(GallenoPermissionMode mode, PermissionBulkOp op);

  /// <summary>
  /// Unlike PageAction and PermissionSave, this call requires a count.
  /// </summary>
  void AccountAction(AccountActionKind action, int count, ActionOutcome outcome);

  /// <summary>メモ操作。発生元を省いた呼出はホームのウィジェットから。</summary>
  void MemoAction(MemoActionKind action, HomeFeatureSource source = HomeFeatureSource.Widget, MemoSaveKind? saveKind = null, string? scope = null);

  void NoticeAction(NoticeActionKind action, HomeFeatureSource source);

  /// <summary>
  /// isAdmin is nullable, so a migration event can be logged without an admin flag.
  /// </summary>
  void MigrationAction(MigrationPhase phase, MigrationOutcome outcome, bool? isAdmin);
}
