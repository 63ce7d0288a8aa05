/*
 * Checks, without rendering, the rules the memo editor relies on. The scope test covers which
 * update scopes MemoUpdateScopeResolver offers for two sets of flags. The repeat test covers how
 * RepeatOptionFactory and RepeatRuleBuilder match a custom repeat to a template and build its
 * options.
 */
using Lanletro.Domain.Home.Features.Memo;
using Xunit;

namespace Lanletro.Tests.Home;

/// <summary>The rules the memo edit rests on: which update scopes are offered, and when a custom repeat is a template.</summary>
public sealed class MemoRepeatRuleTests
{
    [Fact]
    public void Scopes_drop_single_for_a_new_pattern_and_future_on_the_first_occurrence()
    {
        Assert.Equal([MemoUpdateScopeType.Single, MemoUpdateScopeType.Future, MemoUpdateScopeType.All],
            MemoUpdateScopeResolver.Resolve(false, true, false, false, false).AllowedScopes);
        // With this second set of flags only All remains, and it also becomes the default.
        var patternOnFirst = MemoUpdateScopeResolver.Resolve(true, false, false, true, false);
        Assert.Equal([MemoUpdateScopeType.All], patternOnFirst.AllowedScopes);
        Assert.Equal(MemoUpdateScopeType.All, patternOnFirst.DefaultScope);
    }

    [Fact]
    public void Custom_repeat_equal_to_a_template_selects_it_and_a_wider_one_stays_custom()
    {
        var wednesday = new DateTime(2026, 6, 17);
        var options = RepeatOptionFactory.Create(wednesday);
        var weekly = new MemoCustomRepeatSetting { Frequency = RepeatFrequency.Weekly };
        weekly.SelectedDays[3] = true;
        Assert.Equal("weekly", RepeatOptionFactory.FindMatchingTemplate(options, weekly, wednesday)?.Key);

        // A second selected day makes the setting wider than the weekly template, so no template
        // matches.
        weekly.SelectedDays[5] = true;
        Assert.Null(RepeatOptionFactory.FindMatchingTemplate(options, weekly, wednesday));
        var thirdWednesday = new MemoCustomRepeatSetting { Frequency = RepeatFrequency.Monthly, MonthlyOptionKey = "nth" };
        // The last option is the custom one. The nth monthly choice yields weekday 3 and
        // week-of-month 3 for this start.
        Assert.Equal([("Weekday", 3), ("WeekOfMonth", 3)],
            RepeatRuleBuilder.Build(options[^1], thirdWednesday, wednesday)!.Options.Select(o => (o.OptionType, o.OptionValue)));
    }
}
