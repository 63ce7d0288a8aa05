namespace Lanletro.Domain.Home.Features.Memo.E2E;

/// <summary>
/// E2Eテスト間でサービスの状態をリセットするための抽象化
/// </summary>
public interface IE2EStateResetter
{
    /// <summary>
    /// サービスの状態をリセットする
    /// </summary>
    void ResetState();
}
