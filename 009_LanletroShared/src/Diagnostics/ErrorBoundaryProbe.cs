using Microsoft.AspNetCore.Components;

namespace Lanletro.Shared.Diagnostics;

/// <summary>
/// アプリ本体 Razor が組み込んだ ErrorBoundary 試験機（MsgId=3608100606）。
/// Factory 未設定 / 例外 → null。null のとき呼出元は注入しない（既定の ErrorBoundary 確認用）。
/// </summary>
public static class ErrorBoundaryProbe
{
  public static Func<string, RenderFragment>? Factory { get; set; }

  internal static RenderFragment? Create(string scope)
  {
    // Read once into a local so that a concurrent reset of Factory between the null check and the
    // call cannot cause a null invocation.
    var f = Factory;
    if (f is null)
    {
      return null;
    }

    // A throwing factory must not break rendering; null tells the caller to inject nothing,
    // leaving the default ErrorBoundary.
    try
    {
      return f(scope);
    }
    catch
    {
      return null;
    }
  }
}
