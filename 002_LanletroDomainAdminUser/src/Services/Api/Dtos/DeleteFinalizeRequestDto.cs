namespace Lanletro.Domain.AdminUser.Services.Api.Dtos;

/// <summary>
/// SystemDBApi POST /api/adminuser/delete/finalize のリクエスト JSON 形状。
/// customerdb-api での削除が成功した後に呼び出し、削除依頼キュー行を消去する。
/// </summary>
public sealed class DeleteFinalizeRequestDto
{
    /// <summary>削除依頼キュー ID。</summary>
    public int RequestQueueId { get; set; }
}
