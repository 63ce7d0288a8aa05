namespace Lanletro.Domain.Home.Features.Memo;

/// <summary>
/// メモフィルタ変更通知ノーティファイヤーの抽象化
/// </summary>
public interface IMemoFilterChangeNotifier
{
    /// <summary>
    /// フィルタが変更されたときに発行されるイベント
    /// </summary>
    event Action? OnChanged;

    /// <summary>
    /// フィルタの変更を通知する
    /// </summary>
    void NotifyChanged();
}
