using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.AdminUser.Services.Api.Dtos;

/// <summary>
/// ドメイン層用の管理操作結果 DTO。
/// HTTP 応答を逆シリアライズして構築する。
/// </summary>
public sealed class AdminActionResultDto
{
    /// <summary>操作が成功したか。</summary>
    public bool Success { get; set; }

    /// <summary>実際に影響を受けた行数。</summary>
    public int AffectedCount { get; set; }

    /// <summary>失敗時のエラーメッセージ。</summary>
    public string? ErrorMessage { get; set; }

    /// <summary>処理対象から除外された UserId 群。</summary>
    public List<UserId> SkippedUserIds { get; set; } = [];
}
