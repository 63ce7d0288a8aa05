namespace Lanletro.Shared.Startup;

/// <summary>
/// メンテナンス情報を管理するサービスインターフェース
/// </summary>
public interface IMaintenanceService
{
    /// <summary>
    /// 現在のメンテナンス状態を取得する
    /// </summary>
    Task<MaintenanceStatusResponse> GetCurrentStatusAsync();
}
