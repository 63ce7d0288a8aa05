/*
 * Resolves display labels for office select fields. Five delegates each map a code to a label, and
 * FromCodeName binds each one to a fixed field key over a single injected lookup that takes the
 * field key and then the code.
 */
using System;

namespace Lanletro.Domain.GALLENO.Fields;

/// <summary>
/// 事業所フィールドの select 表示ラベル解決を、i18n 配管から隔てる抽象。
///
/// どのリソースキーを引くかという「field→リソースキーの表示用対応」を純粋関数
/// （<see cref="FromCodeName"/>）として持ち、実際の localize は呼び出し側が注入する
/// 委譲関数に任せる。
/// </summary>
public sealed record OfficeVisibilityLabels(
    Func<string, string> BizType,
    Func<string, string> KyCalc,
    Func<string, string> KonenTekiyo,
    Func<string, string> RoundLegal,
    Func<string, string> RoundSitei)
{
    public const string KenpoTekiyoCodeKey = "galleno_kenpo_insurer_id";

    // 経過措置区分の識別に用いる安定キー。
    public const string KonenTekiyoCodeKey = "galleno_konen_id";

    /// <summary>
    /// For example, KonenTekiyo("1") calls codeName("galleno_konen_id", "1"). The lookup runs on
    /// each delegate call, not when the record is built.
    /// </summary>
    public static OfficeVisibilityLabels FromCodeName(Func<string, string, string> codeName) => new(
        BizType:    c => codeName("business_type_id", c),
        KyCalc:     c => codeName("ky_calc_flg", c),
        KonenTekiyo: c => codeName(KonenTekiyoCodeKey, c),
        RoundLegal: c => codeName("konen_round_leagal_id", c),
        RoundSitei: c => codeName("konen_round_id", c));
}
