using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.AdminUser.Models;

/// <summary>
/// 管理機能操作 (有効化・無効化・自己削除等) の結果を表す結果レコード
/// </summary>
public sealed record AdminActionResult(
  bool Success,
  int AffectedCount,
  IReadOnlyList<UserId> SkippedUserIds,
  string? ErrorMessage)
{
  /// <summary>成功結果を生成する</summary>
  /// <param name="affectedCount">操作対象件数</param>
  /// <param name="skipped">処理をスキップした UserId 一覧</param>
  public static AdminActionResult Ok(int affectedCount, IReadOnlyList<UserId>? skipped = null)
  {
    // A null skipped list becomes an empty one, so callers can enumerate SkippedUserIds without a
    // null check.
    return new AdminActionResult(true, affectedCount, skipped ?? [], null);
  }

  /// <summary>失敗結果を生成する</summary>
  /// <param name="errorMessage">エラー内容</param>
  public static AdminActionResult Fail(string errorMessage)
  {
    // A failure always reports zero affected users and no skipped IDs.
    return new AdminActionResult(false, 0, [], errorMessage);
  }
}
