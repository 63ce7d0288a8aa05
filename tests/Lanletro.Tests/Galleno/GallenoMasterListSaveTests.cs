/*
 * Drives the department page's create, edit, duplicate-code and delete saves directly through the
 * list base's commit and delete methods, which its grid would otherwise call. A nested subclass
 * exposes the loaded rows and wraps those protected methods. A proxy message box answers every
 * confirmation, so deletes go ahead without a dialog. One test walks a new department through
 * create, edit, a refused code change and delete, checking the row state, the returned error and
 * how many change notices were published.
 */
using System.Reflection;
using Bunit;
using Lanletro.Domain.GALLENO.Pages.SubContents;
using Lanletro.Domain.GALLENO.Services;
using Lanletro.Domain.GALLENO.Services.Department;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Context;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.ValueObjects;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Tests.Galleno.Pages;
using Xunit;

namespace Lanletro.Tests.Galleno;

/// <summary>The list base's save path (CommitRowAsync / DeleteRowAsync) on the NSJ008 department page.</summary>
public sealed class GallenoMasterListSaveTests : GallenoPageContext
{
    /// <summary>The department list page, with the save path its grid drives made callable.</summary>
    public sealed class DepartmentList : GallenoNsj008Page
    {
        /// <summary>
        /// Lets the test wait for the first load and look rows up by code.
        /// </summary>
        public IReadOnlyList<DepartmentListRow> Loaded => Rows;
        /// <summary>
        /// A null original marks a new row: IsNew comes from the same null check, and the
        /// null-forgiving operator lets Original stay null in that case.
        /// </summary>
        public Task<NsInlineEditCommitResult> Commit(DepartmentListRow? original, DepartmentListRow buffer)
            => CommitRowAsync(new NsInlineEditCommit<DepartmentListRow> { Original = original!, Buffer = buffer, IsNew = original is null });
        public Task<bool> Delete(DepartmentListRow row) => DeleteRowAsync(row);
    }

    /// <summary>
    /// Added after the base constructor's registrations, so this message box is the one the page
    /// resolves; DispatchProxy builds the interface implementation from YesMessageBox at runtime.
    /// </summary>
    public GallenoMasterListSaveTests() => Services.AddSingleton(DispatchProxy.Create<IMessageBoxService, YesMessageBox>());

    /// <summary>Answers every confirmation with Yes.</summary>
    public class YesMessageBox : DispatchProxy
    {
        /// <summary>
        /// Replies by the called method's return type, so any confirmation goes ahead whatever its
        /// signature: Task&lt;MessageBoxResult&gt; gets Yes, Task&lt;bool&gt; gets true, a plain
        /// Task completes at once, and any other type gets null.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.ReturnType switch
        {
            var t when t == typeof(Task<MessageBoxResult>) => Task.FromResult(MessageBoxResult.Yes),
            var t when t == typeof(Task<bool>) => Task.FromResult(true),
            var t when t == typeof(Task) => Task.CompletedTask,
            _ => null,
        };
    }

    [Fact]
    public async Task Department_is_created_edited_and_deleted_through_the_list_save_path_and_a_taken_code_is_refused()
    {
        // Office 1 is selected before rendering, so the page loads the departments of that office.
        Services.GetRequiredService<ISelectedGallenoSeqService>().SetSelectedGallenoSeq(1, "本店");
        var published = 0;
        // Counts the master-change notices, so the test can check that each successful save
        // publishes one and the refused one publishes none.
        Services.GetRequiredService<IGallenoMasterChangeNotifier>().Changed += _ => published++;
        var cut = RenderInWindow<DepartmentList>();
        cut.WaitForState(() => cut.Instance.Loaded.Count > 0);
        var page = cut.Instance;
        DepartmentListRow Row(string code) => page.Loaded.Single(r => r.部門コード == code);
        NsInlineEditCommitResult result = null!;

        // The code is entered as " 300" but later found as "300", so the save path stores it
        // trimmed.
        await cut.InvokeAsync(async () => result = await page.Commit(null, new DepartmentListRow { 部門コード = " 300", 部門名称 = "開発部" }));
        Assert.True(result.Success);
        Assert.True(Row("300").部門SEQ.IsPersisted());

        // Edits go on a clone, as an edit buffer would, while the listed row is passed as the
        // original.
        var edit = Row("300").Clone();
        edit.部門名称 = "開発本部";
        edit.親部門SEQ = Row("100").部門SEQ;
        await cut.InvokeAsync(async () => result = await page.Commit(Row("300"), edit));
        Assert.True(result.Success);
        Assert.Equal(("開発本部", Row("100").部門SEQ), (Row("300").部門名称, Row("300").親部門SEQ));

        var clash = Row("300").Clone();
        clash.部門コード = "110";
        // Keeps a reference to the listed row so the test can check afterwards that the failed
        // commit put its code back to "300".
        var original = Row("300");
        // Changing the code to "110", which another department already holds, must be refused.
        await cut.InvokeAsync(async () => result = await page.Commit(original, clash));
        Assert.False(result.Success);
        // The refusal comes back in the result, not as an exception, with exactly one error.
        Assert.Equal(new NsInlineEditError(MsgText.CodeDuplicated, "BU0001"), Assert.Single(result.Errors));
        Assert.Equal("300", original.部門コード); // the applied edit is rolled back

        bool deleted = false;
        await cut.InvokeAsync(async () => deleted = await page.Delete(Row("300")));
        Assert.True(deleted);
        Assert.DoesNotContain(page.Loaded, r => r.部門コード == "300");
        Assert.Equal(3, published); // create, edit, delete: the other master screens are told
    }
}
