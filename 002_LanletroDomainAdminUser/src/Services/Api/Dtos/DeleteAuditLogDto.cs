using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.AdminUser.Services.Api.Dtos;

/// <summary>
/// ドメイン層用の削除依頼キュー項目 DTO。
/// ApiUserDeleteService が SystemDBApi HTTP レスポンスを逆シリアライズして使用する。
/// </summary>
public sealed class DeleteAuditLogDto
{
    /// <summary>削除依頼キュー ID。</summary>
    public int RequestQueueId { get; set; }

    /// <summary>削除操作を実行した操作者の Entra ID ObjectId。</summary>
    public string RequestedByUserId { get; set; } = string.Empty;

    /// <summary>操作者のメールアドレス。</summary>
    public string RequestedByMail { get; set; } = string.Empty;

    /// <summary>削除依頼時刻。</summary>
    public DateTime RequestedAt { get; set; }

    /// <summary>削除対象ユーザーの UserId 一覧。</summary>
    public List<UserId> TargetUserIds { get; set; } = [];

    /// <summary>個々のユーザー削除結果の一覧。</summary>
    public List<DeleteUserResultDto> Results { get; set; } = [];
}

/// <summary>
/// ドメイン層用の個別ユーザー削除結果 DTO。
/// ApiUserDeleteService が HTTP 応答を逆シリアライズして使用する。
/// </summary>
public sealed class DeleteUserResultDto
{
    /// <summary>対象ユーザーの Entra ID ObjectId。</summary>
    public UserId UserId { get; set; }

    /// <summary>対象ユーザーの UserName (削除時点のスナップショット)。</summary>
    public string UserName { get; set; } = string.Empty;

    /// <summary>対象ユーザーのメールアドレス (削除時点のスナップショット)。</summary>
    public string MailAddress { get; set; } = string.Empty;

    /// <summary>個別削除のステータスコード。</summary>
    public int StatusCode { get; set; }

    /// <summary>削除処理が成功したかどうか。</summary>
    public bool Succeeded { get; set; }

    /// <summary>削除失敗時のエラーメッセージ。成功時は null。</summary>
    public string? Error { get; set; }
}
