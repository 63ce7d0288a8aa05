using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.TwoFactor;

/// <summary>
/// 二段階認証プロンプトサービス
/// ライフサイクルと認証結果管理を担う
/// </summary>
public interface ITwoFactorPrompt
{
    /// <summary>
    /// 二段階認証プロンプトを表示し、認証結果を返す
    /// </summary>
    /// <param name="allowCancel">キャンセル操作を許可するか（false の場合アプリ終了のみ）</param>
    /// <returns>認証成功なら true、キャンセル/失敗なら false</returns>
    Task<bool> ShowAsync(UserId userId, bool allowCancel = false);
}
