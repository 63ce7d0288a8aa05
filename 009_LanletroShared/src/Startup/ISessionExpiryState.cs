namespace Lanletro.Shared.Startup;

/// <summary>
/// セッション切れ検知を通知するためのプロセス内シングルトン。
/// </summary>
public interface ISessionExpiryState
{
    /// <summary>
    /// セッション切れ検知済みかどうか
    /// </summary>
    bool IsExpired { get; }

    /// <summary>
    /// セッション切れ状態の変化時に発火。
    /// </summary>
    event Action? Changed;

    /// <summary>
    /// セッション切れを記録する
    /// </summary>
    void MarkExpired();

    /// <summary>
    /// 状態フラグ（<see cref="IsExpired"/>）をクリアする
    /// </summary>
    void Clear();
}
