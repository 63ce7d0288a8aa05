/*
 * Defines the values passed to the login metrics and notifier: the sign-in result and how
 * two-factor authentication was handled.
 */
namespace Lanletro.Shared.Diagnostics;

/// <summary>サインインの結果。</summary>
public enum LoginOutcome
{
    Success,
    Failed,
}

/// <summary>二段階認証の扱い。</summary>
public enum TwoFactorDisposition
{
    /// <summary>二段階認証の設定が無い。</summary>
    NotRequired,
    /// <summary>有効期間内の検証済み記録があり、入力を省いた。</summary>
    Remembered,
    /// <summary>今回の入力で検証した。</summary>
    Verified,
    /// <summary>検証できなかった（入力の中止・失敗）。</summary>
    Failed,
}
