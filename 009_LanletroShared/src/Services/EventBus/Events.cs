namespace Lanletro.Shared.Services.EventBus;

// ------------------------------------------------------------------
// 事件定義
// ------------------------------------------------------------------

/// <summary>
/// Someone 請求開啟「新入會」面板時發送
/// </summary>
public record HelpNewRegistrationRequestedEvent : IAppEvent;

/// <summary>
/// 當任何 Memo 進行 Create / Update / Delete 後發送，
/// 讓訂閱端可重新整理統計、徵信紀錄等
/// </summary>
public record MemoChangedEvent : IAppEvent;
