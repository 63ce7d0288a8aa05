namespace Lanletro.Domain.Home.Features.Menu;

/// <summary>
/// Legacy My Menu の利用可否を提供するサービスのインターフェース。
/// </summary>
public interface IMyMenuAvailabilityService
{
    /// <summary>
    /// 現在セッションで My Menu を表示してよいかを返す
    /// </summary>
    Task<bool> IsAvailableAsync();
}
