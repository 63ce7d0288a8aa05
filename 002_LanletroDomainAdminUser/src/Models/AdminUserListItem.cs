using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.AdminUser.Models;

/// <summary>
/// 管理ダッシュボードのユーザー一覧に表示する行モデル
/// </summary>
public sealed class AdminUserListItem
{
  /// <summary>M365 ユーザー ID</summary>
  public required UserId UserId { get; init; }

  /// <summary>顧客 ID</summary>
  public required CustomerId CustomerId { get; init; }

  /// <summary>表示名</summary>
  public string DisplayName { get; init; } = string.Empty;

  /// <summary>メールアドレス</summary>
  public string Mail { get; init; } = string.Empty;

  /// <summary>UserPrincipalName</summary>
  public string UserPrincipalName { get; init; } = string.Empty;

  /// <summary>
  /// 使用端末名 (顧客 DB の DefaultMachineName)
  /// </summary>
  public string? MachineName { get; set; }

  /// <summary>アカウント有効状態</summary>
  public bool AccountEnabled { get; init; } = true;

  /// <summary>管理ロール保有フラグ</summary>
  public bool IsAdmin { get; set; }

  /// <summary>
  /// TAP MFA 登録状態 (null は未取得)
  /// </summary>
  public bool? IsMfaEnabled { get; set; }

  /// <summary>自己行フラグ (自分自身の行であれば true)</summary>
  public bool IsOwn { get; set; }
}
