/*
 * Opens a labor standards inspection office search sub-window by configuring
 * NsMasterSearchWindowPage for LaborStandardsOfficeDto rows. Each search is sent to the injected
 * inspection office service, and rows are keyed by office code. InitialKeyword, the owner window
 * id and the selection and close callbacks go to the master page unchanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Lanletro.Shared.Components.MasterSearch;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Services.LaborStandardsOfficeSearch;
using Lanletro.Shared.Services.OfficeSearch;
using Lanletro.Shared.SubWindows;

namespace Lanletro.Shared.Components.LaborStandardsOfficeSearch;

/// <summary>管轄監督署検索サブウィンドウ。NsMasterSearchWindowPage を監督署用に薄くバインドする。</summary>
[SubWindowMinSize(640, 360)]
public class NsLaborStandardsOfficeSearchWindowPage : ComponentBase
{
    /// <summary>
    /// Injected by the framework before rendering; it is the only data source for the Search
    /// delegate.
    /// </summary>
    [Inject] private ILaborStandardsOfficeSearchService LaborStandardsOfficeSearch { get; set; } = default!;

    [Parameter] public Func<LaborStandardsOfficeDto, Task>? OnSelected { get; set; }
    [Parameter] public Func<Task>? OnClosedWithoutSelection { get; set; }
    [Parameter] public Guid OwnerWindowId { get; set; }
    /// <summary>
    /// Optional starting keyword; null is forwarded as null.
    /// </summary>
    [Parameter] public string? InitialKeyword { get; set; }

    /// <summary>
    /// Static, so one list serves every instance; columns run office code, prefecture name, office
    /// name.
    /// </summary>
    private static readonly IReadOnlyList<NsMasterSearchColumn<LaborStandardsOfficeDto>> _columns =
    [
        new NsMasterSearchColumn<LaborStandardsOfficeDto> { ItemId = "LO_CODE", Title = "監督署コード", FieldName = "監督署コード", Get = x => x.監督署コード },
        new NsMasterSearchColumn<LaborStandardsOfficeDto> { ItemId = "LO_PREF", Title = "都道府県", FieldName = "都道府県", Get = x => x.都道府県名 },
        new NsMasterSearchColumn<LaborStandardsOfficeDto> { ItemId = "LO_NAME", Title = "監督署名称", FieldName = "監督署名称", Get = x => x.監督署名称 }
    ];

    /// <summary>
    /// Sequence numbers stay constant per call site for Blazor's render diff; new parameters take
    /// new numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NsMasterSearchWindowPage<LaborStandardsOfficeDto>>(0);
        builder.AddComponentParameter(1, "Title", "管轄監督署検索");
        builder.AddComponentParameter(2, "Placeholder", "監督署コード・都道府県・名称で検索");
        builder.AddComponentParameter(3, "NotFoundMessage", MsgText.NoMatch("監督署"));
        builder.AddComponentParameter(4, "Columns", _columns);
        // Keyword and mode pass through untouched; any interpretation of mode is left to the
        // service.
        builder.AddComponentParameter(5, "Search", new Func<string, string, Task<IReadOnlyList<LaborStandardsOfficeDto>>>((keyword, mode) => LaborStandardsOfficeSearch.SearchAsync(keyword, mode)));
        // The office code is the row key the master page uses for each result.
        builder.AddComponentParameter(6, "KeyOf", new Func<LaborStandardsOfficeDto, string>(x => x.監督署コード));
        builder.AddComponentParameter(7, "InitialKeyword", InitialKeyword);
        builder.AddComponentParameter(8, "OwnerWindowId", OwnerWindowId);
        builder.AddComponentParameter(9, "OnSelected", OnSelected);
        builder.AddComponentParameter(10, "OnClosedWithoutSelection", OnClosedWithoutSelection);
        builder.CloseComponent();
    }
}
