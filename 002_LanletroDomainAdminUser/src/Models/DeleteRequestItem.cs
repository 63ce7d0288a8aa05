using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.AdminUser.Models;

/// <summary>
/// 削除リクエスト (1 バッチ) の結果サマリー
/// </summary>
public sealed record DeleteRequestItem(
  int RequestQueueId,
  string RequestedByUserId,
  string RequestedByMail,
  DateTime RequestedAt,
  IReadOnlyList<UserId> TargetUserIds,
  IReadOnlyList<DeleteUserResult> Results);

/// <summary>
/// 個別ユーザー削除の結果
/// </summary>
public sealed record DeleteUserResult(
  UserId UserId,
  string UserName,
  string MailAddress,
  int StatusCode,
  bool Succeeded,
  string? Error);
