/*
 * Plain property classes for maintenance state: whether maintenance is ongoing with an optional
 * schedule, plus advance-notice and emergency-notice records. All three schedule classes share the
 * same five fields, and the emergency one adds a grace period in minutes.
 */
namespace Lanletro.Shared.Startup
{
    public class MaintenanceStatusResponse
    {
        public bool IsOngoing { get; set; }
        /// <summary>
        /// Null when no schedule is attached, so readers must check it before use.
        /// </summary>
        public MaintenanceInfo? Schedule { get; set; }
    }

    /// <summary>
    /// メンテナンスのスケジュール情報。
    /// </summary>
    public class MaintenanceInfo
    {
        public int ScheduleId { get; set; }
        /// <summary>
        /// Defaults to an empty string, so an instance built without a title never holds null here.
        /// </summary>
        public string Title { get; set; } = string.Empty;
        public string Detail { get; set; } = string.Empty;
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    /// <summary>
    /// メンテナンスの事前告知情報。
    /// </summary>
    public class MaintenanceWarningInfo
    {
        public int ScheduleId { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Detail { get; set; } = string.Empty;
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    /// <summary>
    /// 緊急メンテナンスの告知情報。GraceMinutes は開始までの猶予 (分)。
    /// </summary>
    public class EmergencyMaintenanceInfo
    {
        public int ScheduleId { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Detail { get; set; } = string.Empty;
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int GraceMinutes { get; set; }
    }
}
