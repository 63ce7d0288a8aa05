namespace Lanletro.Shared.Startup;

/// <summary>
/// メンテナンス通知シミュレータインターフェース。
/// </summary>
public interface IMaintenanceSimulator
{
    /// <summary>
    /// シミュレーション用のメンテナンス警告を受け取る。
    /// </summary>
    void SimulateWarning(MaintenanceWarningInfo info);

    /// <summary>
    /// シミュレーション用のメンテナンス開始通知を受け取る。
    /// </summary>
    void SimulateStart(int scheduleId);

    /// <summary>
    /// シミュレーション用の緊急メンテナンス通知を受け取る。
    /// </summary>
    void SimulateEmergency(EmergencyMaintenanceInfo info);
}
