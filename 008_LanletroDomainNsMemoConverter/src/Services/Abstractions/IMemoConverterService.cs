namespace Lanletro.Domain.NsMemoConverter.Services.Abstractions
{
    /// <summary>
    /// Service that converts (ini) legacy memo to (json) Lanletro compatible format
    /// </summary>
    public interface IMemoConverterService
    {
        /// <summary>
        /// Retrieves a list of memo ini filenames
        /// </summary>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Ini file list</returns>
        Task<IniFilesResult> GetIniFilesAsync(CancellationToken ct = default);
        /// <summary>
        /// Converts a legacy ini memo and outputs in json format compatible with Lanletro (Create Memo -> Memo Inbox)
        /// </summary>
        /// <param name="iniFiles">Ini filenames</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Ini file content serialized as json</returns>
        Task<string> ConvertMemoDataAsync(IReadOnlyList<string> iniFiles, CancellationToken ct = default);
    }
}
