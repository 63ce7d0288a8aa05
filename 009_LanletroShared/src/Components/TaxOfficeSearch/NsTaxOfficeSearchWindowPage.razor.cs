/*
 * Shows the tax-office search sub-window by rendering the shared NsMasterSearchWindowPage for
 * TaxOfficeDto. It supplies the title, placeholder, not-found message, columns, row key and search
 * delegate. Its own parameters pass straight through, so the shared page handles the selection and
 * close callbacks, the owner window and the initial keyword.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lanletro.Shared.Components.MasterSearch;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Services.OfficeSearch;
using Lanletro.Shared.Services.TaxOfficeSearch;
using Lanletro.Shared.SubWindows;

namespace Lanletro.Shared.Components.TaxOfficeSearch;

/// <summary>
/// 管轄税務署検索ウィンドウ用の具体コンポーネント。
/// 内部実装は MasterSearch 共通基盤 (NsMasterSearchWindowPage) に委譲し、
/// TaxOfficeDto 固有の列定義と検索 API 呼び出しだけを定義する。
/// </summary>
[SubWindowMinSize(640, 360)]
public class NsTaxOfficeSearchWindowPage : ComponentBase
{
    /// <summary>
    /// Static and read-only, so every window shares one column list. Each column shows one
    /// TaxOfficeDto field through its Get delegate.
    /// </summary>
    private static readonly IReadOnlyList<NsMasterSearchColumn<TaxOfficeDto>> _columns =
    [
        new() { ItemId = "TO_CODE", Title = "税務署コード", FieldName = "税務署コード", Get = x => x.税務署コード },
        new() { ItemId = "TO_PREF", Title = "都道府県",     FieldName = "都道府県",     Get = x => x.都道府県名 },
        new() { ItemId = "TO_NAME", Title = "税務署名称",   FieldName = "税務署名称",   Get = x => x.税務署名称 },
    ];

    [Parameter] public Func<TaxOfficeDto, Task>? OnSelected { get; set; }
    [Parameter] public Func<Task>? OnClosedWithoutSelection { get; set; }
    [Parameter] public Guid OwnerWindowId { get; set; }
    [Parameter] public string? InitialKeyword { get; set; }

    [Inject] private ITaxOfficeSearchService TaxOfficeSearch { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<NsMasterSearchWindowPage<TaxOfficeDto>>(0);
        __builder.AddComponentParameter(1, nameof(NsMasterSearchWindowPage<TaxOfficeDto>.Title), "管轄税務署検索");
        __builder.AddComponentParameter(2, nameof(NsMasterSearchWindowPage<TaxOfficeDto>.Placeholder), "税務署コード・都道府県・名称で検索");
        __builder.AddComponentParameter(3, nameof(NsMasterSearchWindowPage<TaxOfficeDto>.NotFoundMessage), MsgText.NoMatch("税務署"));
        __builder.AddComponentParameter(4, nameof(NsMasterSearchWindowPage<TaxOfficeDto>.Columns), _columns);
        // Wraps the injected service so the shared page can call it with whatever keyword and mode
        // it chooses. The result list is returned unchanged.
        __builder.AddComponentParameter(5, nameof(NsMasterSearchWindowPage<TaxOfficeDto>.Search),
            (Func<string, string, Task<IReadOnlyList<TaxOfficeDto>>>)((keyword, mode)
                => TaxOfficeSearch.SearchAsync(keyword, mode)));
        // Rows are identified by their tax office code, which the shared page receives as each
        // row's key.
        __builder.AddComponentParameter(6, nameof(NsMasterSearchWindowPage<TaxOfficeDto>.KeyOf), (Func<TaxOfficeDto, string>)(x => x.税務署コード));
        __builder.AddComponentParameter(7, nameof(NsMasterSearchWindowPage<TaxOfficeDto>.InitialKeyword), InitialKeyword);
        __builder.AddComponentParameter(8, nameof(NsMasterSearchWindowPage<TaxOfficeDto>.OwnerWindowId), OwnerWindowId);
        // Both callbacks are passed as given, including null, so the caller decides whether a
        // selection or a close without a choice is reported.
        __builder.AddComponentParameter(9, nameof(NsMasterSearchWindowPage<TaxOfficeDto>.OnSelected), OnSelected);
        __builder.AddComponentParameter(10, nameof(NsMasterSearchWindowPage<TaxOfficeDto>.OnClosedWithoutSelection), OnClosedWithoutSelection);
        __builder.CloseComponent();
    }
}
