/*
 * Exercises the office list page and the office detail window against the in-memory offices. In
 * the constructor, the export, admin-check and file-open services are replaced by small classes
 * the tests control. The list tests render the page, wait for a seeded office name, then drive the
 * keyword box, the filter dialog, the admin-only permission button, a CSV import and an export of
 * checked rows. The detail tests change or blank the office name and check the stored value or the
 * required-field message.
 */
using System.Reflection;
using System.Text;
using Bunit;
using Lanletro.Domain.GALLENO.Pages;
using Lanletro.Domain.GALLENO.Pages.SubContents;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Export;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.Import;
using Lanletro.Tests.CMN;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lanletro.Tests.Galleno.Pages;

/// <summary>The office list (NSJ100) and the office detail window over the in-memory offices.</summary>
public sealed class GallenoOfficePageTests : GallenoPageContext
{
    /// <summary>
    /// Keeps the file the export would write, so a test can read its headers and rows.
    /// </summary>
    private readonly SavedExport _export = new();

    /// <summary>
    /// IsAdmin starts false; a test sets it before rendering to get the admin view.
    /// </summary>
    private readonly AdminCheck _admin = new();
    /// <summary>
    /// A test sets NextFile on it to choose the file the import receives.
    /// </summary>
    private readonly HostWindows _files = new();

    public GallenoOfficePageTests()
    {
        // Added after the base constructor's registrations, so these are the services the pages
        // resolve.
        Services.AddSingleton<IExportService>(_export);
        Services.AddSingleton<IAdminStatusProvider>(_admin);
        Services.AddSingleton<IFileOpenService>(_files);
    }

    /// <summary>The server's admin check.</summary>
    private sealed class AdminCheck : IAdminStatusProvider
    {
        public bool IsAdmin { get; set; }
        /// <summary>
        /// Answers from IsAdmin at call time, so a page rendered after the flag changes gets the
        /// new answer.
        /// </summary>
        public Task<bool> IsCurrentUserAdminAsync(CancellationToken ct = default) => Task.FromResult(IsAdmin);
    }

    private IRenderedComponent<GallenoNsj100Page> RenderList()
    {
        var cut = RenderInWindow<GallenoNsj100Page>();
        // Waiting for a seeded office name means every test starts from a loaded list.
        cut.WaitForAssertion(() => Assert.Contains("株式会社北山テスト", cut.Markup));
        return cut;
    }

    [Fact]
    public void Galleno_menu_opens_the_office_list_as_the_domain_default()
    {
        var navigation = Services.GetRequiredService<NavigationManager>();
        // Initialized with the test's navigation manager, so the menu page's launch shows up in
        // its Uri.
        Services.GetRequiredService<IContentAreaController>().Initialize(navigation);

        Render<GallenoMenuPage>(); // what the sidebar's β menu launches: LaunchTarget.Page("GALLENO")

        // Compares the path of the current Uri with the list page's route template, ignoring case.
        var route = typeof(GallenoNsj100Page).GetCustomAttribute<RouteAttribute>()!.Template;
        Assert.Equal(route, new Uri(navigation.Uri).AbsolutePath, ignoreCase: true);
    }

    [Fact]
    public void Office_list_filters_by_keyword_and_leaves_expired_contracts_out_by_default()
    {
        var cut = RenderList();
        Assert.Contains("帝愛グループ", cut.Markup);
        Assert.DoesNotContain("年調テクノ山川", cut.Markup); // 契約満期: 含めない

        cut.Find("input[placeholder='検索']").Input("北山");

        // Retried until the filtered list has rendered.
        cut.WaitForAssertion(() => Assert.DoesNotContain("帝愛グループ", cut.Markup));
        Assert.Contains("株式会社北山テスト", cut.Markup);
    }

    [Fact]
    public void Office_list_filter_dialog_narrows_the_list_to_the_chosen_wage_input_method()
    {
        var cut = RenderList();
        Button(cut, "フィルタ").Click();
        // Picks the select whose parent's text contains 賃金入力.
        var select = Dialogs.WaitForElements(".mud-select").First(s => s.ParentElement!.TextContent.Contains("賃金入力"));
        select.QuerySelector(".mud-input-control")!.MouseDown();
        Popovers.WaitForElements(".mud-list-item").Last().Click(); // codes 1, 2 as the offices hold them
        Button(Dialogs, "検索").Click();

        // Choosing the last code leaves out 株式会社デモテスト and keeps 株式会社北山テスト.
        cut.WaitForAssertion(() => Assert.DoesNotContain("株式会社デモテスト", cut.Markup));
        Assert.Contains("株式会社北山テスト", cut.Markup);
    }

    [Fact]
    public void Office_permission_button_opens_the_permission_dialog_for_an_admin_only()
    {
        var user = RenderList();
        // Each RenderList call renders a new page, so setting the flag between the two renders
        // gives the second page the admin answer while the first keeps the button disabled.
        Assert.True(Button(user, "事業所権限設定").HasAttribute("disabled"));

        _admin.IsAdmin = true;
        var admin = RenderList();
        Button(admin, "事業所権限設定").Click();
        Dialogs.WaitForElement(".ns-permission-dialog");
    }

    [Fact]
    public void Office_import_adds_the_offices_of_the_chosen_file_to_the_list()
    {
        // A header row and one office, coded 000077.
        _files.NextFile = new FileOpenResult("事業所.csv", Encoding.UTF8.GetBytes("事業所コード,事業所名称\r\n000077,新潟取込商事\r\n"));
        var cut = RenderList();
        Button(cut, "インポート").Click();
        Button(Dialogs, "事業所情報").Click();
        // Clicking the drop zone makes the page ask the file-open service, which returns NextFile.
        Dialogs.WaitForElement(".import-dropzone").Click();
        Button(Dialogs, "次へ").Click();
        Button(Dialogs, "取込開始").Click();

        cut.WaitForAssertion(() => Assert.Contains("新潟取込商事", cut.Markup));
        // Read with .Result because this test method is synchronous.
        Assert.Contains(Offices.GetListAsync().Result, o => o.事業所コード == "000077");
    }

    /// <summary>The host's save dialog: keeps the file the export would write.</summary>
    private sealed class SavedExport : IExportService
    {
        public ExportFileEntry? File { get; private set; }

        /// <summary>
        /// Builds the file entry from the rows and definition rather than writing a file, and
        /// reports success.
        /// </summary>
        public Task<bool> ExportWithFormatChoiceAsync<T>(IEnumerable<T> rows, ExportDefinition<T> definition, string fileName)
        {
            File = ExportFileEntry.Of(fileName, rows, definition);
            return Task.FromResult(true);
        }
    }

    [Fact]
    public void Export_writes_the_checked_offices_with_the_list_columns()
    {
        var cut = RenderList();
        Button(cut, "エクスポート").Click();
        foreach (var name in new[] { "株式会社北山テスト", "帝愛グループ" })
            cut.WaitForElements("tbody tr").First(r => r.TextContent.Contains(name)).QuerySelector("input[type=checkbox]")!.Change(true);

        Button(cut, "実行").Click();
        Dialogs.WaitForAssertion(() => Button(Dialogs, "実行").Click());

        cut.WaitForAssertion(() => Assert.NotNull(_export.File));
        // Finds the name column by header text, so the check holds whatever the column order.
        var nameColumn = _export.File!.Headers.ToList().IndexOf("事業所名称");
        // Both sides are sorted, so only which offices were written is checked, not their order.
        Assert.Equal(new[] { "株式会社北山テスト", "帝愛グループ" }.Order(), _export.File.Rows.Select(r => (string)r[nameColumn]!).Order());
    }

    [Fact]
    public async Task Office_detail_saved_with_a_changed_name_is_reloaded_with_it()
    {
        var cut = await RenderDetailAsync("000010");
        cut.Find("[data-ns-field='Name'] input").Input("テスト商事");
        Button(cut, "保存").Click();
        // The save asks for confirmation, answered with はい.
        Dialogs.WaitForAssertion(() => Button(Dialogs, "はい").Click());

        var seq = (await Offices.GetListAsync()).Single(o => o.事業所コード == "000010").事業所SEQ;
        // Read through the service, so this shows the change was stored and not only shown.
        cut.WaitForAssertion(() => Assert.Equal("テスト商事", Offices.GetDetailAsync(seq).Result.Basic.事業所名称));
        // A new window loads from the service, so the saved name is read back.
        var reopened = await RenderDetailAsync("000010");
        Assert.Equal("テスト商事", reopened.Find("[data-ns-field='Name'] input").GetAttribute("value"));
    }

    [Fact]
    public async Task Office_detail_with_the_name_left_empty_reports_it_and_saves_nothing()
    {
        var cut = await RenderDetailAsync("000010");
        cut.Find("[data-ns-field='Name'] input").Input("");
        Button(cut, "保存").Click();

        // The required-field message is shown inside the name field's own block.
        cut.WaitForAssertion(() => Assert.Contains(NsValidationMessages.Required, cut.Find("[data-ns-field='Name']").TextContent));
        // The stored name is still the seeded one, so nothing was saved.
        Assert.Equal("テスト事業所", (await Offices.GetListAsync()).Single(o => o.事業所コード == "000010").事業所名称);
    }
}
