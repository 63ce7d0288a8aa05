/*
 * Cascades itself to its child content as a fixed value, so that descendant participants can
 * register with it. When asked, it validates every registered participant, moves focus to the
 * first one that reports a problem, and returns whether any did.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lanletro.Shared.Components.Forms;

public class NsDateValidationScope : ComponentBase
{
    private readonly List<INsDateValidationParticipant> _participants = new();

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // IsFixed means consumers take the value once and are not re-rendered through it; the
        // scope instance never changes.
        __builder.OpenComponent<CascadingValue<NsDateValidationScope>>(0);
        __builder.AddAttribute(1, "Value", this);
        __builder.AddAttribute(2, "IsFixed", true);
        __builder.AddAttribute(3, "ChildContent", (RenderFragment)(__inner =>
        {
            __inner.AddContent(4, ChildContent);
        }));
        __builder.CloseComponent();
    }

    internal void Register(INsDateValidationParticipant participant)
    {
        // The Contains check keeps each participant listed once, so it is validated only once per
        // check.
        if (!_participants.Contains(participant)) _participants.Add(participant);
    }

    internal void Unregister(INsDateValidationParticipant participant) => _participants.Remove(participant);

    internal int RegisteredCount => _participants.Count;

    public Task<bool> HasInvalidAsync() => ValidateAllAsync(includeRequired: true);

    public Task<bool> HasIncompleteAsync() => ValidateAllAsync(includeRequired: false);

    private async Task<bool> ValidateAllAsync(bool includeRequired)
    {
        INsDateValidationParticipant? first = null;
        // Iterating a snapshot means a Register or Unregister during validation cannot break the
        // loop.
        foreach (var participant in _participants.ToArray())
        {
            // ValidateForSubmit runs before the null test, so every participant is validated, not
            // just those up to the first failure.
            if (participant.ValidateForSubmit(includeRequired) && first is null) first = participant;
        }
        if (first is null) return false;
        await first.FocusAsync();
        return true;
    }
}
