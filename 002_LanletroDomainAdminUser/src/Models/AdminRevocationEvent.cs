using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.AdminUser.Models;

/// <summary>
/// 管理者操作によるセッション失効イベントを表す値オブジェクト
/// </summary>
public sealed record AdminRevocationEvent(
  UserId UserId,
  DateTime RevokedAt,
  string Reason);
