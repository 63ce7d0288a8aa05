/*
 * Opens a branch code search sub-window for a single bank by configuring NsMasterSearchWindowPage
 * for BranchOptionDto rows. ZenginCode fixes the bank. It is passed to every branch search and is
 * also handed over as the reset token, so the results follow whichever bank the caller set. Rows
 * are keyed by branch code, and the callbacks pass through unchanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Lanletro.Shared.Components.MasterSearch;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Services.FinanceInst;
using Lanletro.Shared.SubWindows;

namespace Lanletro.Shared.Components.FinanceInst;

/// <summary>支店コード検索サブウィンドウ。<see cref="ZenginCode"/> で指定された全銀銀行の支店を検索する。</summary>
[SubWindowMinSize(640, 360)]
public class NsBranchSearchPage : ComponentBase
{
    [Inject] private IFinanceInstService FinanceInst { get; set; } = default!;

    /// <summary>対象銀行の全銀コード。空の場合は検索結果が空になる。</summary>
    [Parameter] public string ZenginCode { get; set; } = "";

    [Parameter] public Func<BranchOptionDto, Task>? OnSelected { get; set; }
    [Parameter] public Func<Task>? OnClosedWithoutSelection { get; set; }
    [Parameter] public Guid OwnerWindowId { get; set; }

    /// <summary>
    /// Shared by all instances; a null branch name is shown as an empty string.
    /// </summary>
    private static readonly IReadOnlyList<NsMasterSearchColumn<BranchOptionDto>> _columns =
    [
        new NsMasterSearchColumn<BranchOptionDto> { ItemId = "BR_CODE", Title = "支店コード", FieldName = "全銀支店コード",   Get = x => x.全銀支店コード },
        new NsMasterSearchColumn<BranchOptionDto> { ItemId = "BR_NAME", Title = "支店名",     FieldName = "金融機関支店名称", Get = x => x.金融機関支店名称 ?? "" }
    ];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NsMasterSearchWindowPage<BranchOptionDto>>(0);
        builder.AddComponentParameter(1, "Title", "支店コード検索");
        builder.AddComponentParameter(2, "Placeholder", "支店コード・支店名で検索");
        builder.AddComponentParameter(3, "NotFoundMessage", MsgText.NoMatch("支店"));
        builder.AddComponentParameter(4, "Columns", _columns);
        // The lambda reads ZenginCode when each search runs, not when the tree is built. A search
        // therefore uses the bank code current at that moment.
        builder.AddComponentParameter(5, "Search", new Func<string, string, Task<IReadOnlyList<BranchOptionDto>>>((keyword, mode) => FinanceInst.SearchBranchesAsync(ZenginCode, keyword, mode)));
        builder.AddComponentParameter(6, "KeyOf", new Func<BranchOptionDto, string>(x => x.全銀支店コード));
        // ZenginCode doubles as the reset token, giving the master page a value that changes
        // whenever the target bank changes.
        builder.AddComponentParameter(7, "SearchResetToken", ZenginCode);
        builder.AddComponentParameter(8, "OwnerWindowId", OwnerWindowId);
        builder.AddComponentParameter(9, "OnSelected", OnSelected);
        builder.AddComponentParameter(10, "OnClosedWithoutSelection", OnClosedWithoutSelection);
        builder.CloseComponent();
    }
}
