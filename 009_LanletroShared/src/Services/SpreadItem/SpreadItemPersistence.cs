/*
 * Saving is possible only with a service instance and non-blank program and list IDs. Null, empty
 * or whitespace-only IDs all count as missing.
 */
namespace Lanletro.Shared.Services.SpreadItem;

/// <summary>表示項目設定を保存できるか（保存先の画面が決まり、サービスがある）。</summary>
public static class SpreadItemPersistence
{
    public static bool IsEnabled(ISpreadItemSettingService? service, string? programId, string? listId) =>
        service is not null && !string.IsNullOrWhiteSpace(programId) && !string.IsNullOrWhiteSpace(listId);
}
