/*
 * Runs the NSJ009 list page against the test context's services. An office is marked as selected,
 * and the page is rendered in a window. A row is added and saved, and then the job-post service is
 * read for that office to show the row was stored there.
 */
using Bunit;
using Lanletro.Domain.GALLENO.Pages.SubContents;
using Lanletro.Domain.GALLENO.Services.JobPost;
using Lanletro.Shared.Context;
using Lanletro.Shared.ValueObjects;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lanletro.Tests.Galleno.Pages;

/// <summary>A sub-master list page (NSJ009 職位) of the office selected in the header.</summary>
public sealed class GallenoSubMasterPageTests : GallenoPageContext
{
    [Fact]
    public void Job_post_row_added_on_the_list_page_is_saved_for_the_selected_office()
    {
        Services.GetRequiredService<ISelectedGallenoSeqService>().SetSelectedGallenoSeq(1, "株式会社デモテスト");
        var cut = RenderInWindow<GallenoNsj009Page>();
        cut.WaitForAssertion(() => Assert.Contains("部長", cut.Markup));

        Button(cut, "新規作成").Click();
        cut.WaitForElement("input[value='06']"); // the next free code is offered
        cut.Find("input[maxlength='20']").Input("主事");
        Button(cut, "保存").Click();

        var jobPosts = Services.GetRequiredService<IJobPostService>();
        // The retried assertion blocks on .Result each time it runs. IsPersisted is what separates
        // a stored row from one that was only added on screen.
        cut.WaitForAssertion(() => Assert.Contains(jobPosts.GetListAsync(GallenoSeq.Existing(1)).Result,
            j => j.役職コード == "06" && j.役職名称 == "主事" && j.役職SEQ.IsPersisted()));
    }
}
