using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.AdminUser.Services.Api.Dtos;

/// <summary>
/// SystemDBApi / CustomerDBApi のうち、UserId リストを 1 プロパティだけ持つリクエスト JSON 形状。
/// 例: POST /api/adminuser/delete/preflight, POST /api/customerdb/admin/users/delete。
/// </summary>
public sealed class UserIdsRequestDto
{
    /// <summary>対象ユーザーの Entra ID ObjectId 一覧。</summary>
    public List<UserId> UserIds { get; set; } = [];
}
