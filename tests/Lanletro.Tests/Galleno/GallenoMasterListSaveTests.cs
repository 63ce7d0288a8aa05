using System.Reflection;
using Bunit;
using Lanletro.Domain.GALLENO.Components.MasterList;
using Lanletro.Domain.GALLENO.Services;
using Lanletro.Domain.GALLENO.Services.Department;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Context;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Messages;
using Lanletro.Shared.OfficeSelect;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.ValueObjects;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;
using Xunit;

namespace Lanletro.Tests.Galleno;

/// <summary>The list base's save path (CommitRowAsync / DeleteRowAsync) on departments, as the NSJ008 page drives it.</summary>
public sealed class GallenoMasterListSaveTests : IDisposable
{
    private readonly BunitContext _ctx = new();

    public void Dispose() => _ctx.Dispose();

    /// <summary>The department list page's contract, without its markup.</summary>
    public sealed class DepartmentList : GallenoMasterListPageBase<DepartmentListRow, DepartmentSeq>
    {
        [Microsoft.AspNetCore.Components.Inject] private IDepartmentService Department { get; set; } = default!;
        protected override string MenuId => "GALLENO_NSJ008";
        protected override string HelpPage => "NSJ008";
        protected override string DomId => "nsj008";
        protected override string GridBaseClass => "";
        protected override DepartmentSeq SeqOf(DepartmentListRow row) => row.部門SEQ;
        protected override void SetSeq(DepartmentListRow row, DepartmentSeq seq) => row.部門SEQ = seq;
        protected override string CodeOf(DepartmentListRow row) => row.部門コード;
        protected override string CodeColumnItemId => "DP0001";
        protected override DepartmentListRow CloneRow(DepartmentListRow row) => row.Clone();
        protected override void Canonicalize(DepartmentListRow row) => row.部門コード = DepartmentValidation.CanonicalizeCode(row.部門コード);
        protected override void CopyEditableFields(DepartmentListRow from, DepartmentListRow to)
            => (to.部門コード, to.部門名称, to.親部門SEQ) = (from.部門コード, from.部門名称, from.親部門SEQ);
        protected override IEnumerable<string> FilterTargets(DepartmentListRow row) => [row.部門コード, row.部門名称];
        protected override async Task<IReadOnlyList<DepartmentListRow>> FetchRowsAsync(GallenoSeq officeSeq)
            => (await Department.GetListAsync(officeSeq)).Select(DepartmentListRow.FromDto).ToList();
        protected override async Task<GallenoMasterSaveResult> SendSaveAsync(GallenoSeq officeSeq,
            IReadOnlyList<DepartmentListRow> creates, IReadOnlyList<DepartmentListRow> updates, IReadOnlyList<DepartmentSeq> deletes)
        {
            var r = await Department.SaveBatchAsync(officeSeq, creates.Select(BulkDepartmentItem.FromNewRow).ToList(),
                updates.Select(BulkDepartmentItem.FromExistingRow).ToList(), deletes);
            return new GallenoMasterSaveResult(r.Created, r.Updated, r.Deleted, r.Restored);
        }
        protected override Task OpenImportModalAsync() => Task.CompletedTask;
        protected override Task<bool> ExportSelectedAsync(IReadOnlyList<DepartmentListRow> rows) => Task.FromResult(false);
        protected override string EmptyExportMessage => "";
        protected override string DeleteConfirmTarget => "部門";
        protected override Task OnListAfterRenderAsync(bool firstRender) => Task.CompletedTask;
        protected override void BuildRenderTree(RenderTreeBuilder builder) { }

        public IReadOnlyList<DepartmentListRow> Loaded => Rows;
        public Task<NsInlineEditCommitResult> Commit(DepartmentListRow? original, DepartmentListRow buffer)
            => CommitRowAsync(new NsInlineEditCommit<DepartmentListRow> { Original = original!, Buffer = buffer, IsNew = original is null });
        public Task<bool> Delete(DepartmentListRow row) => DeleteRowAsync(row);
    }

    /// <summary>Answers every confirmation with Yes.</summary>
    public class YesMessageBox : DispatchProxy
    {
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
        _ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        _ctx.Services.AddMudServices();
        _ctx.Services.AddLogging();
        _ctx.Services.AddScoped<ISnackbarService, SnackbarService>();
        _ctx.Services.AddSingleton(DispatchProxy.Create<IMessageBoxService, YesMessageBox>());
        _ctx.Services.AddSingleton<IUsageLog, NullUsageLog>();
        _ctx.Services.AddSingleton<INextGenOfficeSelectRequest, NextGenOfficeSelectRequest>();
        _ctx.Services.AddSingleton<ISelectedGallenoSeqService, SelectedGallenoSeqService>();
        _ctx.Services.AddSingleton<IGallenoMasterChangeNotifier, GallenoMasterChangeNotifier>();
        _ctx.Services.AddSingleton<IDepartmentService, InMemoryDepartmentService>();
        _ctx.Services.GetRequiredService<ISelectedGallenoSeqService>().SetSelectedGallenoSeq(1, "本店");
        var published = 0;
        _ctx.Services.GetRequiredService<IGallenoMasterChangeNotifier>().Changed += _ => published++;
        var cut = _ctx.Render<DepartmentList>();
        var page = cut.Instance;
        DepartmentListRow Row(string code) => page.Loaded.Single(r => r.部門コード == code);
        NsInlineEditCommitResult result = null!;

        await cut.InvokeAsync(async () => result = await page.Commit(null, new DepartmentListRow { 部門コード = " 300", 部門名称 = "開発部" }));
        Assert.True(result.Success);
        Assert.True(Row("300").部門SEQ.IsPersisted());

        var edit = Row("300").Clone();
        edit.部門名称 = "開発本部";
        edit.親部門SEQ = Row("100").部門SEQ;
        await cut.InvokeAsync(async () => result = await page.Commit(Row("300"), edit));
        Assert.True(result.Success);
        Assert.Equal(("開発本部", Row("100").部門SEQ), (Row("300").部門名称, Row("300").親部門SEQ));

        var clash = Row("300").Clone();
        clash.部門コード = "110";
        var original = Row("300");
        await cut.InvokeAsync(async () => result = await page.Commit(original, clash));
        Assert.False(result.Success);
        Assert.Equal(new NsInlineEditError(MsgText.CodeDuplicated, "DP0001"), Assert.Single(result.Errors));
        Assert.Equal("300", original.部門コード); // the applied edit is rolled back

        bool deleted = false;
        await cut.InvokeAsync(async () => deleted = await page.Delete(Row("300")));
        Assert.True(deleted);
        Assert.DoesNotContain(page.Loaded, r => r.部門コード == "300");
        Assert.Equal(3, published); // create, edit, delete: the other master screens are told
    }
}
