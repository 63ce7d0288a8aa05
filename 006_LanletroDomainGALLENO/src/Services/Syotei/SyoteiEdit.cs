/*
 * Carries one edit's eight values as an immutable readonly record struct, compared field by field.
 */
using Lanletro.Shared;

namespace Lanletro.Domain.GALLENO.Services.Syotei;

public readonly record struct SyoteiEdit(
    string 所定労働コード,
    string 所定労働名称,
    string 所定労働起算月度,
    string 所定労働起算日付,
    string 法定休日曜日,
    string 所定休日曜日,
    int 一日所定時間,
    BaseMonthOffset 基準月オフセット区分);
