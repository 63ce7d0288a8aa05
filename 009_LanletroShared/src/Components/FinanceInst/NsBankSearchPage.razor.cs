/*
 * Opens a bank code search sub-window by configuring the generic NsMasterSearchWindowPage for
 * BankOptionDto rows. Searches are delegated to the injected finance institution service, and each
 * row is keyed by its Zengin code. The selection and close callbacks and the owner window id pass
 * straight through to the master page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Lanletro.Shared.Components.MasterSearch;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Services.FinanceInst;
using Lanletro.Shared.SubWindows;

namespace Lanletro.Shared.Components.FinanceInst;

/// <summary>銀行コード検索サブウィンドウ。NsMasterSearchWindowPage を全銀銀行用に薄くバインドする。</summary>
[SubWindowMinSize(640, 360)]
public class NsBankSearchPage : ComponentBase
{
    [Inject] private IFinanceInstService FinanceInst { get; set; } = default!;

    [Parameter] public Func<BankOptionDto, Task>? OnSelected { get; set; }
    [Parameter] public Func<Task>? OnClosedWithoutSelection { get; set; }
    [Parameter] public Guid OwnerWindowId { get; set; }

    /// <summary>
    /// Static, so every instance shares one column list. Each Get projects a display string from a
    /// row, and a null bank name is shown as an empty string.
    /// </summary>
    private static readonly IReadOnlyList<NsMasterSearchColumn<BankOptionDto>> _columns =
    [
        new NsMasterSearchColumn<BankOptionDto> { ItemId = "BK_CODE", Title = "銀行コード", FieldName = "全銀コード", Get = x => x.全銀コード },
        new NsMasterSearchColumn<BankOptionDto> { ItemId = "BK_NAME", Title = "銀行名",     FieldName = "金融機関名称", Get = x => x.金融機関名称 ?? "" }
    ];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NsMasterSearchWindowPage<BankOptionDto>>(0);
        builder.AddComponentParameter(1, "Title", "銀行コード検索");
        builder.AddComponentParameter(2, "Placeholder", "銀行コード・銀行名で検索");
        builder.AddComponentParameter(3, "NotFoundMessage", MsgText.NoMatch("銀行"));
        builder.AddComponentParameter(4, "Columns", _columns);
        // Keyword and mode are forwarded unchanged to SearchBanksAsync; this page adds no
        // filtering of its own.
        builder.AddComponentParameter(5, "Search", new Func<string, string, Task<IReadOnlyList<BankOptionDto>>>((keyword, mode) => FinanceInst.SearchBanksAsync(keyword, mode)));
        // The Zengin code is what identifies each result row to the master page.
        builder.AddComponentParameter(6, "KeyOf", new Func<BankOptionDto, string>(x => x.全銀コード));
        builder.AddComponentParameter(7, "OwnerWindowId", OwnerWindowId);
        builder.AddComponentParameter(8, "OnSelected", OnSelected);
        builder.AddComponentParameter(9, "OnClosedWithoutSelection", OnClosedWithoutSelection);
        builder.CloseComponent();
    }
}
