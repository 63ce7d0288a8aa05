using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.AdminUser.Services.Api.Dtos;

/// <summary>
/// ドメイン層用の管理ユーザー一覧項目 DTO。
/// HTTP 応答を逆シリアライズして構築する。
/// </summary>
public sealed class AdminUserListItemDto
{
    /// <summary>Entra ID の ObjectId。</summary>
    public UserId UserId { get; set; }

    /// <summary>表示名。</summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>メールアドレス。</summary>
    public string Mail { get; set; } = string.Empty;

    /// <summary>ログイン ID (UPN)。</summary>
    public string UserPrincipalName { get; set; } = string.Empty;

    /// <summary>アカウント有効状態。false はログイン不可。</summary>
    public bool AccountEnabled { get; set; } = true;

    /// <summary>管理者フラグ。</summary>
    public bool IsAdmin { get; set; }

    /// <summary>顧客 ID。</summary>
    public CustomerId CustomerId { get; set; }

    /// <summary>機器情報 (機番)。</summary>
    public string? MachineName { get; set; }
}
