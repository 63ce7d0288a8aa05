namespace Lanletro.Domain.Home.Features.Memo;

/// <summary>
/// メモ変更通知ノーティファイヤーの抽象化
/// </summary>
public interface IMemoChangeNotifier
{
    /// <summary>
    /// メモが変更されたときに発行されるイベント
    /// </summary>
    event Action? OnChanged;

    /// <summary>
    /// メモの変更を通知する
    /// </summary>
    void NotifyChanged();
}
