namespace Lanletro.Domain.NsMemoConverter.Services;

/// <summary>
/// 移行対象の ini ファイル一覧。取得できなかったときは ErrorMessage に理由が入る。
/// </summary>
public sealed class IniFilesResult
{
    public List<string> IniFiles { get; set; } = new();
    public string? ErrorMessage { get; set; }
}
