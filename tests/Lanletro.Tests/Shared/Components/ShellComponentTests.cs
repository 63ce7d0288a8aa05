/*
 * Renders shell components (the session expiry gate, the icon and the context menu) and checks
 * what they draw. The gate tests share one SessionExpiryState instance, registered as the
 * ISessionExpiryState singleton, and switch it between expired and cleared while two gates are
 * rendered. The context menu test follows its MudPopover's Open flag through clicks on the
 * trigger, on a disabled item, on an enabled item and on the annotation area.
 */
using Bunit;
using Lanletro.Shared.Components.ContextMenu;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Startup;
using MudBlazor;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lanletro.Tests.Shared.Components;

public class ShellComponentTests : MudTestContext
{
    /// <summary>
    /// The same instance is registered below, so MarkExpired and Clear called by the test reach
    /// every rendered gate.
    /// </summary>
    private readonly SessionExpiryState _session = new();

    public ShellComponentTests()
    {
        Services.AddSingleton<ISessionExpiryState>(_session);
    }

    [Fact]
    public void Session_gate_keeps_its_content_and_shows_the_notice_only_while_expired()
    {
        var window = Render<SessionExpiryGate>(p => p.AddChildContent("<p id='page'>本文</p>"));
        // A second gate with ShowNotice off shows that the flag alone suppresses the notice while
        // the state is expired.
        var main = Render<SessionExpiryGate>(p => p.Add(g => g.ShowNotice, false).AddChildContent("<p>本文</p>"));

        // After expiry the default gate must show the notice and still keep the #page child; the
        // gate with ShowNotice off must show nothing of it.
        _session.MarkExpired();
        window.WaitForAssertion(() => Assert.Contains("セッションの有効期限が切れました", window.Markup));
        Assert.NotNull(window.Find("#page"));
        Assert.DoesNotContain("セッションの有効期限", main.Markup);

        // Clearing the state has to remove the notice again, which needs a wait because the gate
        // re-renders asynchronously.
        _session.Clear();
        window.WaitForAssertion(() => Assert.DoesNotContain("セッションの有効期限", window.Markup));
    }

    [Fact]
    public void Every_icon_key_but_None_draws_an_svg()
    {
        // Goes through every IconKey value: None must render empty markup, and any other key must
        // produce an svg; the key's name is the failure message.
        foreach (var key in Enum.GetValues<IconKey>())
        {
            var markup = Render<NsIcon>(p => p.Add(c => c.IconKey, key)).Markup;
            Assert.True(key == IconKey.None ? markup.Length == 0 : markup.Contains("<svg"), key.ToString());
        }
    }

    [Fact]
    public void Context_menu_opens_from_its_trigger_and_runs_only_enabled_items()
    {
        var ran = new List<string>();
        // Two items: the second is disabled, so clicking it must neither run its handler nor close
        // the menu.
        var items = new List<NsContextMenuItemData>
        {
            new() { Text = "印刷", OnClick = () => { ran.Add("印刷"); return Task.CompletedTask; } },
            new() { Text = "削除", IsEnabled = false, OnClick = () => { ran.Add("削除"); return Task.CompletedTask; } },
        };
        // The side bar's trigger: an NsButton, whose MudButton stops its click unless told otherwise.
        var cut = Render<NsContextMenu>(p => p
            .Add(c => c.Items, items)
            .AddChildContent<NsButton>(b => b.Add(x => x.Annotation, "β版")));
        // Reads the open state straight from the MudPopover instance instead of from markup.
        bool Open(IRenderedComponent<NsContextMenu> menu) => menu.FindComponent<MudPopover>().Instance.Open;
        Assert.False(Open(cut));

        // MudBlazor updates its popovers asynchronously: each step waits for the menu to settle.
        cut.Find("button").Click();
        cut.WaitForAssertion(() => Assert.True(Open(cut)));
        // Item 1 is the disabled 削除 entry.
        Popovers.WaitForElements(".ns-context-menu-item")[1].Click();
        Assert.Empty(ran);                                  // disabled: stays open, runs nothing
        Assert.True(Open(cut));
        Popovers.WaitForElements(".ns-context-menu-item")[0].Click();
        cut.WaitForAssertion(() => Assert.Equal(["印刷"], ran));
        cut.WaitForAssertion(() => Assert.False(Open(cut)));   // closed after the choice
        cut.Find(".annotation-area").Click();                  // the caption opens it too, once
        cut.WaitForAssertion(() => Assert.True(Open(cut)));

        // With Disabled set, a click on the trigger must leave the menu closed.
        var disabled = Render<NsContextMenu>(p => p
            .Add(c => c.Items, items).Add(c => c.Disabled, true)
            .AddChildContent<NsButton>(b => b.Add(x => x.Annotation, "β版")));
        disabled.Find("button").Click();
        Assert.False(Open(disabled));
    }
}
