namespace Lanletro.Shared.Diagnostics;

/// <summary>顶层异常终判结果。</summary>
public readonly record struct UnhandledErrorDecision(
    bool MarkHandled,        // 是否将异常标记为已处理
    bool NotifyAndShutDown,  // 是否通知用户并退出
    bool FlushLog);          // 是否刷新日志
