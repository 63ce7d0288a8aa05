/*
 * Enums passed to the permission events of IUsageLog: the view mode and where the editor was
 * opened.
 */
namespace Lanletro.Shared.Components.Galleno;

/// <summary>事業所権限設定の切り口（利用者ごと／事業所ごと）。</summary>
public enum GallenoPermissionMode
{
    User,
    Galleno,
}

/// <summary>事業所権限設定を開いた場所。</summary>
public enum GallenoPermissionEntryPoint
{
    AdminUserHeader,
    AdminUserGridRow,
    GallenoList,
    GallenoDetail,
}
