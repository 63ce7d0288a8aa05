using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Users;

/// <summary>
/// ディレクトリユーザー情報 DTO。
/// </summary>
public sealed class DirectoryUserDto
{
    /// <summary>ユーザー ID</summary>
    public UserId UserId { get; set; }
    /// <summary>表示名</summary>
    public string DisplayName { get; set; } = string.Empty;
    /// <summary>メールアドレス</summary>
    public string Mail { get; set; } = string.Empty;
    /// <summary>ユーザープリンシパル名</summary>
    public string UserPrincipalName { get; set; } = string.Empty;
    /// <summary>顧客 ID</summary>
    public CustomerId CustomerId { get; set; }
    /// <summary>アカウントが有効かどうか</summary>
    public bool AccountEnabled { get; set; } = true;
    /// <summary>端末名</summary>
    public string? MachineName { get; set; }
    /// <summary>システム管理者フラグ</summary>
    public bool IsAdmin { get; set; }
}
