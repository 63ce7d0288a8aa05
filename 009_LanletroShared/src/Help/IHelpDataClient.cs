namespace Lanletro.Shared.Help;

/// <summary>
/// ヘルプデータ API（GET api/help/{page}）。
/// </summary>
public interface IHelpDataClient
{
    Task<IReadOnlyList<HelpEntry>> GetForPageAsync(string pageId);
}
