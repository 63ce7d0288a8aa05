using System.Diagnostics;

namespace Lanletro.Shared.Diagnostics;

/// <summary>
/// Activity.Current を既定で null にしている点を補う。
/// </summary>
/// <remarks>
/// ActivitySource.StartActivity は、リスナーが自分を見つけられないと
/// null を返す。リスナーを登録すると Current が立つ。
/// </remarks>
public static class ActivityTracing
{
    /// <returns>呼出し側は保持すること。破棄すると購読が止まる。</returns>
    public static ActivityListener Install()
    {
        // Set before any listener exists, so that every Activity created from here on carries a
        // W3C id; UnhandledError.CurrentTraceId only reads W3C trace ids.
        Activity.DefaultIdFormat = ActivityIdFormat.W3C;
        Activity.ForceDefaultIdFormat = true;

        var listener = new ActivityListener
        {
            // 全 ActivitySource を聴く。
            ShouldListenTo = static _ => true,

            // 記録はしない。
            // Activity.Current が立つための条件にすぎない。
            Sample = static (ref ActivityCreationOptions<ActivityContext> _)
                => ActivitySamplingResult.PropagationData,
            SampleUsingParentId = static (ref ActivityCreationOptions<string> _)
                => ActivitySamplingResult.PropagationData,
        };
        // Registration alone is what makes StartActivity return an Activity; the returned listener
        // must stay referenced or the subscription ends.
        ActivitySource.AddActivityListener(listener);
        return listener;
    }
}
