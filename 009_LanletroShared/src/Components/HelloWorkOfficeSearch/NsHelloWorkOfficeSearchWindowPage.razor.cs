/*
 * Opens a Hello Work office search sub-window by configuring NsMasterSearchWindowPage for
 * HelloWorkOfficeDto rows. Searches go to the injected office search service with keyword and mode
 * unchanged, and each row is keyed by its office code. InitialKeyword, the owner window id and
 * both callbacks are forwarded without change.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Lanletro.Shared.Components.MasterSearch;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Services.HelloWorkOfficeSearch;
using Lanletro.Shared.Services.OfficeSearch;
using Lanletro.Shared.SubWindows;

namespace Lanletro.Shared.Components.HelloWorkOfficeSearch;

/// <summary>管轄安定所検索サブウィンドウ。NsMasterSearchWindowPage を安定所用に薄くバインドする。</summary>
[SubWindowMinSize(640, 360)]
public class NsHelloWorkOfficeSearchWindowPage : ComponentBase
{
    /// <summary>
    /// Injected by the framework before rendering; the Search delegate below calls only this
    /// service.
    /// </summary>
    [Inject] private IHelloWorkOfficeSearchService HelloWorkOfficeSearch { get; set; } = default!;

    [Parameter] public Func<HelloWorkOfficeDto, Task>? OnSelected { get; set; }
    [Parameter] public Func<Task>? OnClosedWithoutSelection { get; set; }
    [Parameter] public Guid OwnerWindowId { get; set; }
    /// <summary>
    /// Optional starting keyword for the master page; null is passed through as null.
    /// </summary>
    [Parameter] public string? InitialKeyword { get; set; }

    /// <summary>
    /// Static and shared by all instances; the three columns show office code, prefecture name and
    /// office name, in that order.
    /// </summary>
    private static readonly IReadOnlyList<NsMasterSearchColumn<HelloWorkOfficeDto>> _columns =
    [
        new NsMasterSearchColumn<HelloWorkOfficeDto> { ItemId = "HW_CODE", Title = "安定所コード", FieldName = "安定所コード", Get = x => x.安定所コード },
        new NsMasterSearchColumn<HelloWorkOfficeDto> { ItemId = "HW_PREF", Title = "都道府県", FieldName = "都道府県", Get = x => x.都道府県名 },
        new NsMasterSearchColumn<HelloWorkOfficeDto> { ItemId = "HW_NAME", Title = "安定所名称", FieldName = "安定所名称", Get = x => x.安定所名称 }
    ];

    /// <summary>
    /// Sequence numbers are constant per call site for Blazor's render diff, so a new parameter
    /// takes a new number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NsMasterSearchWindowPage<HelloWorkOfficeDto>>(0);
        builder.AddComponentParameter(1, "Title", "管轄安定所検索");
        builder.AddComponentParameter(2, "Placeholder", "安定所コード・都道府県・名称で検索");
        builder.AddComponentParameter(3, "NotFoundMessage", MsgText.NoMatch("安定所"));
        builder.AddComponentParameter(4, "Columns", _columns);
        builder.AddComponentParameter(5, "Search", new Func<string, string, Task<IReadOnlyList<HelloWorkOfficeDto>>>((keyword, mode) => HelloWorkOfficeSearch.SearchAsync(keyword, mode)));
        builder.AddComponentParameter(6, "KeyOf", new Func<HelloWorkOfficeDto, string>(x => x.安定所コード));
        builder.AddComponentParameter(7, "InitialKeyword", InitialKeyword);
        builder.AddComponentParameter(8, "OwnerWindowId", OwnerWindowId);
        builder.AddComponentParameter(9, "OnSelected", OnSelected);
        builder.AddComponentParameter(10, "OnClosedWithoutSelection", OnClosedWithoutSelection);
        builder.CloseComponent();
    }
}
