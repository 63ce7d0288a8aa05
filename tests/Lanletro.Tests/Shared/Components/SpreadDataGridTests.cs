/*
 * Builds NsSpreadDataGrid and NsInlineEditGrid from column declarations written with
 * RenderTreeBuilder, the way list pages declare their columns. Column emits one NsGridTextColumn,
 * and Columns declares three of them: a static code column that is never editable and two
 * name-based columns. The tests cover header order and sorting, multi-selection, inline edits
 * committed through a scope that holds two grids, and bulk cell editing. xUnit creates a new test
 * class instance per test, so each test starts with a fresh _rows and no edits leak between them.
 */
using Bunit;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Xunit;

namespace Lanletro.Tests.Shared.Components;

/// <summary>NsSpreadDataGrid with its declared columns, as the list pages build it.</summary>
public class SpreadDataGridTests : MudTestContext
{
    public SpreadDataGridTests()
    {
        Services.AddSharedServices();
    }

    private sealed class Row(string code, string name)
    {
        public string Code { get; set; } = code;
        public string Name { get; set; } = name;
    }

    /// <summary>
    /// Codes start out of order (02, 01, 03), so sorting by code is visible as 01, 02, 03.
    /// </summary>
    private readonly List<Row> _rows = [new("02", "乙"), new("01", "甲"), new("03", "丙")];

    /// <summary>
    /// Emits one text column with fixed sequence numbers 0 to 7; Set always writes Name whichever
    /// column it belongs to, and SortBy sorts by the same value Get shows.
    /// </summary>
    private static void Column(RenderTreeBuilder b, string id, string title, Func<Row, string> get, bool isStatic = false,
        Func<NsGridEditContext<Row>, bool>? editableWhen = null)
    {
        b.OpenComponent<NsGridTextColumn<Row>>(0);
        b.AddAttribute(1, "ItemId", id);
        b.AddAttribute(2, "Title", title);
        b.AddAttribute(3, "Get", get);
        b.AddAttribute(4, "Set", (Action<Row, string>)((r, v) => r.Name = v));
        b.AddAttribute(5, "SortBy", (Func<Row, object?>)(r => get(r)));
        b.AddAttribute(6, "IsStatic", isStatic);
        b.AddAttribute(7, "EditableWhen", editableWhen);
        b.CloseComponent();
    }

    /// <summary>
    /// C1 shows the code, is static and never editable; C2 shows the name; C3 shows the name with
    /// ｶﾅ appended.
    /// </summary>
    private static RenderFragment Columns => b =>
    {
        Column(b, "C1", "コード", r => r.Code, isStatic: true, editableWhen: _ => false);
        Column(b, "C2", "名称", r => r.Name);
        Column(b, "C3", "カナ", r => r.Name + "ｶﾅ");
    };

    /// <summary>
    /// Reads the visible sortable header captions in display order.
    /// </summary>
    private static string[] Headers(IRenderedComponent<NsSpreadDataGrid<Row>> grid)
        => grid.FindAll("th .sortable-column-header").Select(h => h.TextContent.Trim()).ToArray();

    /// <summary>
    /// Reads the first cell of every body row in display order.
    /// </summary>
    private static string[] FirstColumn(IRenderedComponent<NsSpreadDataGrid<Row>> grid)
        => grid.FindAll("tbody tr").Select(tr => tr.QuerySelectorAll("td")[0].TextContent.Trim()).ToArray();

    [Fact]
    public void Declared_columns_follow_the_applied_order_and_sort_by_header()
    {
        // Captures the columns the grid reports after collecting its declarations.
        IReadOnlyList<NsGridColumn<Row>>? collected = null;
        var grid = Render<NsSpreadDataGrid<Row>>(p => p
            .Add(g => g.Items, _rows)
            .Add(g => g.ColumnDefinitions, Columns)
            .Add(g => g.OnColumnsCollected, cols => collected = cols));

        Assert.Equal(["コード", "名称", "カナ"], Headers(grid));
        Assert.Equal(["C1", "C2", "C3"], collected!.Select(c => c.ItemId));

        // The display-item order hides C2; the static code column stays in front.
        grid.Render(p => p.Add(g => g.Order, ["C3"]));
        Assert.Equal(["コード", "カナ"], Headers(grid));

        // Clicking the code header sorts ascending, turning 02, 01, 03 into 01, 02, 03.
        grid.FindAll("th .sortable-column-header")[0].Click();
        Assert.Equal(["01", "02", "03"], FirstColumn(grid));
    }

    [Fact]
    public void Multi_selection_reports_the_checked_rows()
    {
        HashSet<Row>? selected = null;
        var grid = Render<NsSpreadDataGrid<Row>>(p => p
            .Add(g => g.Items, _rows)
            .Add(g => g.ColumnDefinitions, Columns)
            .Add(g => g.MultiSelection, true)
            .Add(g => g.SelectedItemsChanged, s => selected = s));

        // The second row's check box.
        grid.FindAll("tbody input[type=checkbox]")[1].Change(true);
        // The unsorted grid keeps list order, so the second box belongs to _rows[1], code 01.
        Assert.Equal([_rows[1]], selected!);
    }

    [Fact]
    public async Task Inline_edit_commits_a_copy_and_one_scope_keeps_one_grid_editing()
    {
        var commits = new List<NsInlineEditCommit<Row>>();
        // HostId becomes the element id queried as #ga or #gb; CloneRow gives the edit its own
        // buffer, validation always returns no errors, and every commit is recorded and reported
        // as committed.
        RenderFragment Grid(string hostId, IReadOnlyList<Row> rows) => b =>
        {
            b.OpenComponent<NsInlineEditGrid<Row>>(0);
            b.AddAttribute(1, "HostId", hostId);
            b.AddAttribute(2, "Rows", rows);
            b.AddAttribute(3, "ColumnDefinitions", Columns);
            b.AddAttribute(4, "CloneRow", (Func<Row, Row>)(r => new Row(r.Code, r.Name)));
            b.AddAttribute(5, "Signature", (Func<Row, string>)(r => r.Code + "|" + r.Name));
            b.AddAttribute(6, "ValidateAsync", (Func<Row, bool, Task<IReadOnlyList<NsInlineEditError>>>)((_, _) =>
                Task.FromResult<IReadOnlyList<NsInlineEditError>>([])));
            b.AddAttribute(7, "CommitAsync", (Func<NsInlineEditCommit<Row>, Task<NsInlineEditCommitResult>>)(c =>
            {
                commits.Add(c);
                return Task.FromResult(NsInlineEditCommitResult.Committed);
            }));
            b.AddAttribute(8, "CreatePlaceholderRow", (Func<Row>)(() => new Row("", "")));
            b.AddAttribute(9, "PrepareNewEdit", (Func<Row>)(() => new Row("", "")));
            b.CloseComponent();
        };
        // Both grids sit inside one NsInlineEditScope, which is what ties their editing state
        // together.
        var cut = Render(b =>
        {
            b.OpenComponent<NsInlineEditScope>(0);
            b.AddAttribute(1, "ChildContent", (RenderFragment)(c =>
            {
                c.AddContent(2, Grid("ga", [_rows[0]]));
                c.AddContent(3, Grid("gb", [_rows[1]]));
            }));
            b.CloseComponent();
        });
        var grids = cut.FindComponents<NsInlineEditGrid<Row>>();
        var (a, b2) = (grids[0], grids[1]);

        // Begins the edit on the renderer's dispatcher, as a component method call must run there.
        await a.InvokeAsync(() => a.Instance.BeginEditRowAsync(_rows[0]));
        // C1 is not editable, so the row's first input is C2, whose Set writes Name.
        a.Find("#ga tbody input").Input("乙改");
        Assert.Equal("乙", _rows[0].Name);   // the row waits for the commit
        a.FindAll("#ga button").Single(x => x.TextContent.Trim() == "保存").Click();

        var commit = Assert.Single(commits);
        // Original is the very row from the list and Buffer is the clone holding the typed value;
        // editing ends after the save.
        Assert.Same(_rows[0], commit.Original);
        Assert.Equal("乙改", commit.Buffer.Name);
        Assert.False(a.Instance.IsEditing);

        // An unchanged edit in one grid closes when the other grid starts one.
        await a.InvokeAsync(() => a.Instance.BeginEditRowAsync(_rows[0]));
        await b2.InvokeAsync(() => b2.Instance.BeginEditRowAsync(_rows[1]));
        Assert.False(a.Instance.IsEditing);
        Assert.True(b2.Instance.IsEditing);
    }

    [Fact]
    public void Bulk_edit_opens_only_editable_cells_and_reports_changes()
    {
        Row? changed = null;
        var grid = Render<NsSpreadDataGrid<Row>>(p => p
            .Add(g => g.Items, _rows)
            .Add(g => g.ColumnDefinitions, Columns)
            .Add(g => g.BulkEdit, true)
            .Add(g => g.BulkEditMode, NsBulkEditMode.Cell)
            .Add(g => g.OnBulkCellChanged, r => changed = r));

        // The first row is _rows[0] (code 02); its static code cell is plain text, leaving two
        // inputs, one each for C2 and C3.
        var firstRow = grid.FindAll("tbody tr")[0];
        Assert.Equal("02", firstRow.QuerySelectorAll("td")[0].TextContent.Trim());   // not editable
        Assert.Equal(2, firstRow.QuerySelectorAll("input").Length);

        // Input writes through Set straight onto the row and raises OnBulkCellChanged with that
        // row.
        grid.FindAll("tbody tr")[0].QuerySelectorAll("input")[0].Input("乙改");
        Assert.Same(_rows[0], changed);
        Assert.Equal("乙改", _rows[0].Name);
    }
}
