using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.AdminUser.Services.Api.Dtos;

/// <summary>
/// SystemDBApi POST /api/adminuser/delete/execute のリクエスト JSON 形状。
/// </summary>
public sealed class DeleteExecuteRequestDto
{
    /// <summary>削除対象ユーザーの UserId 一覧。</summary>
    public List<UserId> UserIds { get; set; } = [];

    /// <summary>削除を実行する操作者の Entra ID ObjectId。</summary>
    public string OperatorUserId { get; set; } = string.Empty;
}
