using MudBlazor;

/// <summary>
/// アプリケーションのテーマを生成する。
/// </summary>
public interface IAppThemeFactory
{
    /// <summary>
    /// Returns a MudBlazor theme for the application.
    /// </summary>
    MudTheme Create();
}
