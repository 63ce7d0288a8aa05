/*
 * Builds launch targets for programs that run outside this app: two fixed programs with a fixed
 * argument, and a customer-specific menu program named by the legacy service. For MYMENU with no
 * customer menu, BuildMyMenu throws, while TryBuild returns null.
 */
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Navigation;

/// <summary>
/// 外部ドメイン（別 exe）起動先の生成
/// </summary>
public static class ExternalDomainLaunchTargets
{
    /// <summary>
    /// ESIA
    /// </summary>
    public static LaunchTarget BuildEsia()
        => LaunchTarget.App("SFEW00", "NSYS=OFF");

    /// <summary>
    /// MYNUMBER
    /// </summary>
    public static LaunchTarget BuildMynumber()
        => LaunchTarget.App("SHMA00", "NSYS=OFF");

    /// <summary>
    /// MYMENU（顧客別アプリ）
    /// </summary>
    /// <exception cref="InvalidOperationException">顧客別メニューが無い場合</exception>
    public static LaunchTarget BuildMyMenu(ILegacySystemService legacy, CustomerId customerId)
    {
        // The empty-ID check comes first, so the legacy service is asked only about a non-empty
        // customer ID.
        if (string.IsNullOrEmpty((string)customerId) || !legacy.HasCustomerSpecificMenu(customerId))
        {
            throw new InvalidOperationException(
                $"MYMENU の顧客別 exe を解決できません: customerId='{customerId}'");
        }

        // The name is used as returned. LaunchService appends ".exe" later if the name has no dot.
        var exeName = legacy.GetCustomerSpecificMenuName(customerId);
        return LaunchTarget.App(exeName);
    }

    /// <summary>
    /// ドメイン ID から外部起動先を生成する（対象外は null）
    /// </summary>
    public static LaunchTarget? TryBuild(string domainId, ILegacySystemService legacy, CustomerId customerId)
    {
        // Returning early also keeps null away from ToUpperInvariant below.
        if (string.IsNullOrEmpty(domainId)) return null;

        // Matching ignores case, so "esia" and "Esia" both produce the ESIA target. Repeating the
        // MYMENU check here makes TryBuild return null where BuildMyMenu would throw.
        return domainId.ToUpperInvariant() switch
        {
            "ESIA" => BuildEsia(),
            "MYNUMBER" => BuildMynumber(),
            "MYMENU" => string.IsNullOrEmpty((string)customerId) || !legacy.HasCustomerSpecificMenu(customerId)
                ? null
                : BuildMyMenu(legacy, customerId),
            _ => null,
        };
    }
}
