namespace Lanletro.Shared.Diagnostics;

/// <summary>サインインの結果。</summary>
public enum LoginOutcome
{
    Success,
    Failed,
}

/// <summary>二段階認証の扱い（名前で参照する値はまだない）。</summary>
public enum TwoFactorDisposition
{
}
