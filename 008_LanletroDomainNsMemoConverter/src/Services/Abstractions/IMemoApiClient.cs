using Lanletro.Domain.NsMemoConverter.Services.Api.Dtos;

namespace Lanletro.Domain.NsMemoConverter.Services.Abstractions
{
    /// <summary>
    /// Memos are created per user: the user id is passed apart from the request details.
    /// </summary>
    public interface IMemoApiClient
    {
        /// <summary>
        /// Creates a Memo
        /// </summary>
        /// <param name="userId">User Id</param>
        /// <param name="request">Memo Details Request</param>
        /// <returns>New MemoId</returns>
        Task<int> CreateMemoAsync(string userId, CreateMemoRequest request, CancellationToken ct = default);
    }
}
