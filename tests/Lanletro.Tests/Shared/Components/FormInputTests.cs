/*
 * The shared Ns* form components are rendered under MudTestContext and driven with bUnit input,
 * key, blur and change events. Each test checks the values the component raises through
 * ValueChanged, the attributes it renders, and the arguments it passes to the
 * NsTextBoxInterop.attach JS call. The constructor registers an AppSettingsService backed by
 * IniFolderLegacySystem on the temp folder, because the components resolve IAppSettingsService.
 */
using Bunit;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Inputs;
using Lanletro.Shared.Settings;
using Lanletro.Tests.MemoConverter;
using Lanletro.Shared.ValueObjects;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lanletro.Tests.Shared.Components;

/// <summary>Input rules the detail pages rely on, driven through the components the pages use.</summary>
public class FormInputTests : MudTestContext
{
    public FormInputTests()
    {
        // The settings read the fake's values, including its DateFormat of Wareki.
        Services.AddSingleton<IAppSettingsService>(new AppSettingsService(new IniFolderLegacySystem(Path.GetTempPath())));
    }

    /// <summary>The limits reach the text box's input filter: (wrapper, maxBytes, digitsOnly, allowPattern, normalize, hankakuOnly).</summary>
    private object?[] AttachArguments() => JSInterop.Invocations["NsTextBoxInterop.attach"].Last().Arguments.Skip(1).ToArray();

    [Fact]
    public void Code_box_limits_digits_and_commits_the_canonical_code_on_Enter()
    {
        // The default code marks that nothing has been committed.
        KikinOrgCode committed = default;
        var cut = Render<NsCodeBox<KikinOrgCode>>(p => p
            .Add(c => c.MaxLength, 2)
            .Add(c => c.DigitsOnly, true)
            .Add(c => c.ValueChanged, v => committed = v));

        // Character limits go to the filter; a character-count limit is no byte limit.
        Assert.Equal(new object?[] { 0, true, null, true, false }, AttachArguments());
        // The character limit goes to maxlength, while the maxBytes argument above stays 0.
        Assert.Equal("2", cut.Find("input").GetAttribute("maxlength"));

        cut.Find("input").Input("1");
        Assert.Equal(default, committed);   // typing only drafts
        cut.Find("input").KeyDown(new KeyboardEventArgs { Key = "Enter" });
        // With MaxLength 2, the typed "1" is padded to "01", both in the committed value and in
        // the box.
        Assert.Equal("01", committed.Value);
        Assert.Equal("01", cut.Find("input").GetAttribute("value"));
    }

    [Fact]
    public void Byte_mode_and_character_kind_filter_reach_the_input_filter()
    {
        Render<NsCodeBox<KikinOrgCode>>(p => p
            .Add(c => c.MaxLength, 40)
            .Add(c => c.LengthMode, NsTextLengthMode.Bytes)
            .Add(c => c.InputFilter, NsInputFilter.HankakuAlnum));

        // In byte mode 40 is passed as maxBytes, and the half-width alphanumeric filter arrives as
        // a one-character pattern.
        Assert.Equal(new object?[] { 40, false, "^[0-9A-Za-z]$", true, false }, AttachArguments());
    }

    [Fact]
    public void Postal_code_overflow_fills_the_next_box_and_Backspace_returns_to_the_first()
    {
        string? value = null;
        var cut = Render<NsPostNo>(p => p.Add(c => c.ValueChanged, v => value = v));
        var boxes = cut.FindAll("input");
        // Each box takes its share plus the boxes after it, so a pasted code fits.
        Assert.Equal("7", boxes[0].GetAttribute("maxlength"));

        // Of the pasted "1234567", the first box keeps "123", "4567" flows into the second box,
        // and ValueChanged gets all seven digits.
        cut.FindAll("input")[0].Input("1234567");
        Assert.Equal("1234567", value);
        Assert.Equal("123", cut.FindAll("input")[0].GetAttribute("value"));
        Assert.Equal("4567", cut.FindAll("input")[1].GetAttribute("value"));

        cut.FindAll("input")[1].Input("");
        // Backspace on the empty second box deletes the first box's last digit: 123 becomes 12.
        cut.FindAll("input")[1].KeyDown(new KeyboardEventArgs { Key = "Backspace" });
        Assert.Equal("12", value);
    }

    [Fact]
    public void Segment_scope_spreads_typing_over_its_text_boxes_and_Backspace_steps_back()
    {
        // The labour-insurance number boxes of CmnNsc004RohoTable: 2-1-2 digits.
        int[] caps = [2, 1, 2];
        var values = new string[3];
        var cut = Render(b =>
        {
            b.OpenComponent<NsSegmentScope>(0);
            b.AddAttribute(1, "ChildContent", (RenderFragment)(c =>
            {
                for (var i = 0; i < caps.Length; i++)
                {
                    // The loop variable is copied so that each callback writes its own index;
                    // capturing i would give every callback 3, past the end of the array.
                    var k = i;
                    c.OpenComponent<NsTextBox>(2);
                    c.AddAttribute(3, "MaxLength", caps[k]);
                    c.AddAttribute(4, "InputFilter", NsInputFilter.Digits);
                    c.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, v => values[k] = v));
                    c.CloseComponent();
                }
            }));
            b.CloseComponent();
        });
        // 5 = 2 + 1 + 2, the first box's share plus the boxes after it.
        Assert.Equal("5", cut.FindAll("input")[0].GetAttribute("maxlength"));

        // "12345" splits by the caps 2, 1, 2 into "12", "3", "45".
        cut.FindAll("input")[0].Input("12345");
        Assert.Equal(["12", "3", "45"], values);

        cut.FindAll("input")[2].Input("");
        // Backspace on the empty last box steps back and deletes the middle box's only digit, so
        // it is also emptied.
        cut.FindAll("input")[2].KeyDown(new KeyboardEventArgs { Key = "Backspace" });
        Assert.Equal(["12", "", ""], values);
    }

    [Fact]
    public void Telephone_box_normalises_dashes_and_full_width_digits()
    {
        string? value = null;
        var cut = Render<NsTelBox>(p => p.Add(c => c.ValueChanged, v => value = v));

        // 13 characters, digits and '-' only, with normalising on.
        Assert.Equal(new object?[] { 13, false, "^[0-9-]$", true, false }, AttachArguments());
        // Full-width digits and both dash-like characters become ASCII.
        cut.Find("input").Input("０３－1234ー5678");
        Assert.Equal("03-1234-5678", value);
    }

    [Fact]
    public void Required_box_shows_its_error_on_blur_unless_the_group_owns_it()
    {
        var cut = Render<NsTextBox>(p => p.Add(c => c.Required, true));
        cut.Find("input").Blur();
        cut.WaitForAssertion(() => Assert.Contains("入力は必須です。", cut.Markup));   // MudBlazor handles blur asynchronously

        var blurred = false;
        // With GroupOwnsRequired the box still raises OnBlurred but leaves the message to its
        // group.
        var grouped = Render<NsTextBox>(p => p.Add(c => c.Required, true).Add(c => c.GroupOwnsRequired, true)
            .Add(c => c.OnBlurred, () => blurred = true));
        grouped.Find("input").Blur();
        grouped.WaitForAssertion(() => Assert.True(blurred));
        // A forced re-render would show a message set late, so its absence is checked after it.
        grouped.Render();
        Assert.DoesNotContain("入力は必須です。", grouped.Markup);
    }

    [Fact]
    public void Date_box_reads_western_and_era_dates_and_flags_bad_or_out_of_range_ones_on_blur()
    {
        DateTime? value = null;
        // MinYear 2000 rejects earlier years.
        var cut = Render<NsDate>(p => p.Add(c => c.MinYear, 2000).Add(c => c.ValueChanged, v => value = v));

        cut.Find("input[type=text]").Input("2024/06/20");
        Assert.Equal(new DateTime(2024, 6, 20), value);

        cut.Find("input[type=checkbox]").Change(true);   // 和暦
        cut.WaitForAssertion(() =>   // once the switch has re-rendered the box
        {
            // Inside the wait because the box is replaced when the mode switches.
            cut.Find("input[type=text]").Input("平成31年04月30日");
            Assert.Equal(new DateTime(2019, 4, 30), value);
        });

        cut.Find("input[type=checkbox]").Change(false);
        cut.Find("input[type=text]").Input("1999/05/01");   // before MinYear
        Assert.Null(value);
        // An impossible date leaves the value null, and the message only shows after blur.
        cut.Find("input[type=text]").Input("2024/13/40");
        cut.Find("input[type=text]").Blur();
        Assert.Null(value);
        cut.WaitForAssertion(() => Assert.Contains("有効な日付ではありません。", cut.Markup));

        // The page then loads another record's date: the old error goes.
        cut.Render(p => p.Add(c => c.Value, new DateTime(2024, 7, 1)));
        Assert.DoesNotContain("有効な日付ではありません。", cut.Markup);
    }

    [Fact]
    public void Number_box_clamps_to_its_range()
    {
        decimal? value = null;
        // MaxValue 150 caps the input.
        var cut = Render<NsNumber>(p => p.Add(c => c.MaxValue, 150m).Add(c => c.ValueChanged, v => value = v));

        // 200 is clamped to 150, both in the value and in the shown text.
        cut.Find("input").Input("200");
        Assert.Equal(150m, value);
        Assert.Equal("150", cut.Find("input").GetAttribute("value"));
    }
}
