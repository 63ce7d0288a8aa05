namespace Lanletro.Shared.Helpers;

/// <summary>
/// E2E モードの有効化を判定する純粋なゲート (F-78)。
///
/// デバッグビルドかつ環境値が空でなく "false" 以外のときのみ有効になる。
/// リリースビルドでは envValue とは無関係に常に無効化される。
/// </summary>
public static class E2EModeGate
{
    public static bool ShouldEnableE2EMode(string? envValue, bool isDebugBuild)
    {
        if (!isDebugBuild)
        {
            return false;
        }

        // Only a case-insensitive exact "false" disables it. " false" with a space, or any other
        // non-empty value, enables it.
        return !string.IsNullOrEmpty(envValue)
            && !string.Equals(envValue, "false", StringComparison.OrdinalIgnoreCase);
    }
}
