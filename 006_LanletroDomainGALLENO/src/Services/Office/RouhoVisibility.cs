/*
 * Derives which groups of labour insurance inputs to show from the Seiritsu, Tekiyo and Pay codes,
 * using the same key strings as the tables in RouhoCodes. The two bank sections appear only when
 * Seiritsu is "2", with Pay "1" or "2" respectively.
 */
namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>労保の入力項目について、労保の区分により表示が異なる項目の判定。</summary>
public static class RouhoVisibility
{
    public const string SeiritsuNotJoin = "0";
    public const string SeiritsuIndividual = "1";
    public const string SeiritsuAdmin = "2";

    public const string TekiyoBoth = "1";
    public const string TekiyoRousai = "2";
    public const string TekiyoKoyo = "3";

    public const string PayCash = "0";
    public const string PayTransfer = "1";
    public const string PayAccTransfer = "2";

    public static Flags Resolve(string? seiritsu, string? tekiyo, string? pay)
    {
        // Only the exact value "0" counts as not joined, so a null or unknown Seiritsu still shows
        // the common section. The insurance sections then depend on Tekiyo: for example, "1" shows
        // both, and null shows neither.
        bool notjoin = seiritsu == SeiritsuNotJoin;
        bool admin = seiritsu == SeiritsuAdmin;
        bool join = !notjoin;
        bool rousai = join && (tekiyo == TekiyoBoth || tekiyo == TekiyoRousai);
        bool koyo = join && (tekiyo == TekiyoBoth || tekiyo == TekiyoKoyo);

        return new Flags(
            ShowCommon: join,
            ShowRosai: rousai,
            ShowKoyo: koyo,
            ShowAdmin: admin,
            ShowJimuBank: admin && pay == PayTransfer,
            ShowTorihikiBank: admin && pay == PayAccTransfer);
    }

    public readonly record struct Flags(
        bool ShowCommon,
        bool ShowRosai,
        bool ShowKoyo,
        bool ShowAdmin,
        bool ShowJimuBank,
        bool ShowTorihikiBank);
}
