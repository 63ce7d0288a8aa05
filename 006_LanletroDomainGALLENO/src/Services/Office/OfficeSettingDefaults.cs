/*
 * Fills empty health and pension rounding legal divisions of an OfficeSetting with code "1"; other
 * fields stay untouched and a null setting throws.
 */
namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>
/// 事業所設定の保存前補完の共通定数
/// </summary>
public static class OfficeSettingDefaults
{
    // 社保_健保_端数処理法令区分・社保_厚年_端数処理法令区分の補完値。
    public const string RoundLegalFollowCode = "1";

    public static void FillMissingRoundLegalDivision(OfficeSetting setting)
    {
        if (setting is null)
        {
            throw new ArgumentNullException(nameof(setting));
        }

        // Only null or empty is replaced; a whitespace value is kept.
        if (string.IsNullOrEmpty(setting.社保_健保_端数処理法令区分))
        {
            setting.社保_健保_端数処理法令区分 = RoundLegalFollowCode;
        }

        if (string.IsNullOrEmpty(setting.社保_厚年_端数処理法令区分))
        {
            setting.社保_厚年_端数処理法令区分 = RoundLegalFollowCode;
        }
    }
}
