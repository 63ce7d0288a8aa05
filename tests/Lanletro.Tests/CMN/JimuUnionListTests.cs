/*
 * Feeds a two-row CSV import into the list page, where the second data row carries a bad code. It
 * checks that the error names that row and column, and that the stored list size is unchanged, so
 * the valid first row is not kept either.
 */
using System.Text;
using Bunit;
using Lanletro.Domain.CMN.Pages.SubContents;
using Lanletro.Domain.CMN.Services.JimuUnion;
using Lanletro.Shared.Services.Import;
using Xunit;

namespace Lanletro.Tests.CMN;

public sealed class JimuUnionListTests
{
    [Fact]
    public async Task Csv_import_with_one_bad_row_reports_that_row_and_imports_nothing()
    {
        await using var host = new CmnTestHost();
        var service = host.Get<IJimuUnionService>();
        var before = (await service.GetListAsync()).Count;
        // NextFile is what the next file pick returns. The bytes start with the UTF-8 byte order
        // mark, and code A1 on the third file line is the row expected to fail.
        host.Windows.NextFile = new FileOpenResult("事務組合.csv", Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(
            "事務組合コード,事務組合名称,郵便番号\r\n07,新潟労働保険事務組合,9500001\r\nA1,長野労働保険事務組合,3800001\r\n")).ToArray());

        var list = host.Ctx.Render<CmnNsc004Page>();
        list.WaitForAssertion(() => Assert.Contains("東京労働保険事務組合", list.Markup));
        list.FindAll("button").First(b => b.TextContent.Contains("インポート")).Click();
        host.Dialogs.WaitForElement(".import-dropzone").Click();
        host.Answer("次へ");
        host.Answer("取込開始");

        host.Dialogs.WaitForAssertion(() => Assert.Contains("1 件のエラーがあります。", host.Dialogs.Markup));
        // the message box lists the file row (header = row 1) and the column
        Assert.Matches(@"3\s*事務組合コード", host.Dialogs.FindAll(".mud-dialog-content").Last().TextContent);
        // An equal count shows that the import stored nothing, not even the valid 07 row.
        Assert.Equal(before, (await service.GetListAsync()).Count);
    }
}
