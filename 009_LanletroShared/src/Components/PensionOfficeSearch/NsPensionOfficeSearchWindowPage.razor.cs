/*
 * Opens a pension office search sub-window by configuring NsMasterSearchWindowPage for
 * PensionOfficeDto rows. Each search is passed to the injected pension office service with its
 * keyword and mode intact, and rows are keyed by office code. InitialKeyword, the owner window id
 * and both callbacks are forwarded without change.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Lanletro.Shared.Components.MasterSearch;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Services.OfficeSearch;
using Lanletro.Shared.Services.PensionOfficeSearch;
using Lanletro.Shared.SubWindows;

namespace Lanletro.Shared.Components.PensionOfficeSearch;

/// <summary>管轄年金事務所検索サブウィンドウ。NsMasterSearchWindowPage を年金事務所用に薄くバインドする。</summary>
[SubWindowMinSize(640, 360)]
public class NsPensionOfficeSearchWindowPage : ComponentBase
{
    /// <summary>
    /// Injected by the framework before rendering; the Search delegate calls only this service.
    /// </summary>
    [Inject] private IPensionOfficeSearchService PensionOfficeSearch { get; set; } = default!;

    [Parameter] public Func<PensionOfficeDto, Task>? OnSelected { get; set; }
    [Parameter] public Func<Task>? OnClosedWithoutSelection { get; set; }
    [Parameter] public Guid OwnerWindowId { get; set; }
    /// <summary>
    /// Optional starting keyword; null is forwarded as null.
    /// </summary>
    [Parameter] public string? InitialKeyword { get; set; }

    /// <summary>
    /// Shared static column list; the order is office code, prefecture name, office name.
    /// </summary>
    private static readonly IReadOnlyList<NsMasterSearchColumn<PensionOfficeDto>> _columns =
    [
        new NsMasterSearchColumn<PensionOfficeDto> { ItemId = "PO_CODE", Title = "年金事務所コード", FieldName = "年金事務所コード", Get = x => x.年金事務所コード },
        new NsMasterSearchColumn<PensionOfficeDto> { ItemId = "PO_PREF", Title = "都道府県", FieldName = "都道府県", Get = x => x.都道府県名 },
        new NsMasterSearchColumn<PensionOfficeDto> { ItemId = "PO_NAME", Title = "年金事務所名称", FieldName = "年金事務所名称", Get = x => x.年金事務所名称 }
    ];

    /// <summary>
    /// Sequence numbers are constant per call site for Blazor's render diff; new parameters take
    /// new numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NsMasterSearchWindowPage<PensionOfficeDto>>(0);
        builder.AddComponentParameter(1, "Title", "管轄年金事務所検索");
        builder.AddComponentParameter(2, "Placeholder", "年金事務所コード・都道府県・名称で検索");
        builder.AddComponentParameter(3, "NotFoundMessage", MsgText.NoMatch("年金事務所"));
        builder.AddComponentParameter(4, "Columns", _columns);
        // Keyword and mode reach SearchAsync unchanged; this page applies no filtering itself.
        builder.AddComponentParameter(5, "Search", new Func<string, string, Task<IReadOnlyList<PensionOfficeDto>>>((keyword, mode) => PensionOfficeSearch.SearchAsync(keyword, mode)));
        // The office code is the row key the master page uses for each result.
        builder.AddComponentParameter(6, "KeyOf", new Func<PensionOfficeDto, string>(x => x.年金事務所コード));
        builder.AddComponentParameter(7, "InitialKeyword", InitialKeyword);
        builder.AddComponentParameter(8, "OwnerWindowId", OwnerWindowId);
        builder.AddComponentParameter(9, "OnSelected", OnSelected);
        builder.AddComponentParameter(10, "OnClosedWithoutSelection", OnClosedWithoutSelection);
        builder.CloseComponent();
    }
}
