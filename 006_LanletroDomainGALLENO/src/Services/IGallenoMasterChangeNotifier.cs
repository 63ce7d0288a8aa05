/*
 * Raises a change event, with an optional message, to every subscriber.
 */
namespace Lanletro.Domain.GALLENO.Services;

/// <summary>管理系マスタ・詳細子の保存/削除を購読側へ通知するサービス。</summary>
public interface IGallenoMasterChangeNotifier
{
    event Action<string?>? Changed;
    void NotifyChanged(string? message = null);
}
