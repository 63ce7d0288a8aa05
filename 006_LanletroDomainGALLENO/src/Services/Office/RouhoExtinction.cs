using System;

namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>労保関係の消滅判定。</summary>
public static class RouhoExtinction
{
    /// <param name="労保関係消滅年月日">労保関係が消滅した日。消滅していなければ null。</param>
    /// <param name="today">判定日。</param>
    public static bool IsExtinct(DateTime? 労保関係消滅年月日, DateTime today)
        => 労保関係消滅年月日 is { } d && d.Date <= today.Date;
}
