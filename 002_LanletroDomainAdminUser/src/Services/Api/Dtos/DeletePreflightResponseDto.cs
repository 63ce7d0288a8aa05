namespace Lanletro.Domain.AdminUser.Services.Api.Dtos;

/// <summary>
/// SystemDBApi POST /api/adminuser/delete/preflight の応答 JSON 形状。
/// ApiUserDeleteService が HttpContentJsonExtensions.ReadFromJsonAsync で
/// このクラスに逆シリアライズし、CanRemoveUsersSafelyAsync の戻り値に Safe を採る。
/// </summary>
public sealed class DeletePreflightResponseDto
{
    /// <summary>削除を実行しても管理者が 1 人以上残る場合 true (削除してよい)。</summary>
    public bool Safe { get; set; }

    /// <summary>Safe=false の場合の理由メッセージ。</summary>
    public string? Reason { get; set; }
}
