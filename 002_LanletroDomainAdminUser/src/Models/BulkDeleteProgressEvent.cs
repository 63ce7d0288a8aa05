namespace Lanletro.Domain.AdminUser.Models;

/// <summary>
/// 一括削除の各ターゲット確定時に発火する進捗イベント
/// 監視側は Succeeded で分岐してログの表示やサマリの集計に使う。
/// </summary>
/// <param name="RequestQueueId">削除リクエストの ID (同一バッチ内で共通)</param>
/// <param name="TargetUserId">対象ユーザー GUID</param>
/// <param name="DisplayName">表示名</param>
/// <param name="Mail">メールアドレス</param>
/// <param name="Index">このリクエスト内での 1 始まりの連番</param>
/// <param name="Total">このリクエストの対象件数</param>
/// <param name="Succeeded">処理が成功したか (スキップは false)</param>
/// <param name="At">確定時刻 (UTC)</param>
public sealed record BulkDeleteProgressEvent(
  int RequestQueueId,
  string TargetUserId,
  string DisplayName,
  string Mail,
  int Index,
  int Total,
  bool Succeeded,
  DateTime At);
