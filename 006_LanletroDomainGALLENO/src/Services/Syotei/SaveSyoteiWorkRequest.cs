using System;
using System.Collections.Generic;

namespace Lanletro.Domain.GALLENO.Services.Syotei;

/// <summary>所定労働更新（更新系）のリクエスト型。</summary>
public sealed record SaveSyoteiWorkRequest
{
    /// <summary>新規年度かどうか。</summary>
    public bool 新規年度 { get; init; }

    /// <summary>所定労働年度。</summary>
    public string 所定労働年度 { get; init; } = "";

    /// <summary>所定労働最終設定区分。</summary>
    public string 所定労働最終設定区分 { get; init; } = "1";

    /// <summary>年平均所定労働日数。</summary>
    public decimal 年平均所定労働日数 { get; init; }

    /// <summary>年平均所定労働時間。</summary>
    public int 年平均所定労働時間 { get; init; }

    /// <summary>年平均自動計算有無。</summary>
    public string 年平均自動計算有無 { get; init; } = "0";

    /// <summary>年平均端数処理区分。</summary>
    public string 年平均端数処理区分 { get; init; } = "1";

    /// <summary>年平均小数桁数。</summary>
    public int 年平均小数桁数 { get; init; }

    /// <summary>年間休日数。</summary>
    public int 年間休日数 { get; init; }

    /// <summary>月別所定労働日数・時間配列。</summary>
    public IReadOnlyList<SyoteiWorkMonthDto> Months { get; init; } = Array.Empty<SyoteiWorkMonthDto>();
}
