namespace Lanletro.Domain.Home.Features.Memo;

/// <summary>
/// 繰り返し頻度
/// </summary>
public enum RepeatFrequency
{
    /// <summary>毎日</summary>
    Daily,
    /// <summary>毎週</summary>
    Weekly,
    /// <summary>毎月</summary>
    Monthly,
    /// <summary>毎年</summary>
    Yearly
}
