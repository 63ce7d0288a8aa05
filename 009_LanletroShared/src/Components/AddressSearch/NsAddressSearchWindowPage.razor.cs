/*
 * Builds the postal-code search window by rendering the generic
 * `NsMasterSearchWindowPage<AddressDto>` with fixed address columns, labels and search settings.
 * The caller's callbacks, owner window id and initial keyword pass through to the inner page
 * unchanged. Searching is handed to the injected `IAddressSearchService` through a delegate. Row
 * identity is handed over as the `KeyOf` composite key.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Lanletro.Shared.Components.MasterSearch;
using Lanletro.Shared.Filtering;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Services.AddressSearch;
using Lanletro.Shared.SubWindows;

namespace Lanletro.Shared.Components.AddressSearch;

/// <summary>
/// 郵便番号検索ウィンドウ本体。列定義だけをここに持ち、
/// 検索・キー付け・見た目・開閉等は <see cref="NsMasterSearchWindowPage{TItem}"/> に委譲する。
/// </summary>
[SubWindowMinSize(640, 360)]
public class NsAddressSearchWindowPage : ComponentBase
{
    /// <summary>
    /// Forwarded as is to the inner page at the `OnSelected` parameter, together with
    /// `OnClosedWithoutSelection` below; this class never invokes either itself.
    /// </summary>
    [Parameter] public Func<AddressDto, Task>? OnSelected { get; set; }
    [Parameter] public Func<Task>? OnClosedWithoutSelection { get; set; }
    /// <summary>
    /// Defaults to `Guid.Empty` when the caller sets nothing, and that value is forwarded
    /// unchanged.
    /// </summary>
    [Parameter] public Guid OwnerWindowId { get; set; } = Guid.Empty;
    [Parameter] public string? InitialKeyword { get; set; }

    /// <summary>
    /// Read only inside the `Search` delegate, so the service is looked up each time the inner page
    /// runs a search.
    /// </summary>
    [Inject] private IAddressSearchService AddressSearch { get; set; } = default!;

    /// <summary>
    /// 表示列の定義。
    /// </summary>
    private static readonly IReadOnlyList<NsMasterSearchColumn<AddressDto>> _columns =
    [
        new NsMasterSearchColumn<AddressDto> { ItemId = "AD_ZIP",   Title = "郵便番号",  FieldName = "郵便番号", Get = x => x.郵便番号 },
        new NsMasterSearchColumn<AddressDto> { ItemId = "AD_PREF",  Title = "都道府県",  FieldName = "都道府県", Get = x => x.都道府県名 },
        new NsMasterSearchColumn<AddressDto> { ItemId = "AD_ADR1",  Title = "住所1",     FieldName = "住所1",    Get = x => x.住所1 },
        new NsMasterSearchColumn<AddressDto> { ItemId = "AD_ADR2",  Title = "住所2",     FieldName = "住所2",    Get = x => x.住所2 },
        new NsMasterSearchColumn<AddressDto> { ItemId = "AD_KANA1", Title = "住所カナ1", FieldName = "住所カナ1", Get = x => x.住所カナ1 },
        new NsMasterSearchColumn<AddressDto> { ItemId = "AD_KANA2", Title = "住所カナ2", FieldName = "住所カナ2", Get = x => x.住所カナ2 },
    ];

    /// <summary>
    /// Inner parameters are set by string name, so a name or value type that does not match the
    /// inner component's parameters fails only at runtime when parameters are applied, not at
    /// compile time.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NsMasterSearchWindowPage<AddressDto>>(0);
        builder.AddComponentParameter(1, "Title", "郵便番号検索");
        builder.AddComponentParameter(2, "Placeholder", "郵便番号・住所・カナで検索");
        builder.AddComponentParameter(3, "NotFoundMessage", MsgText.NoMatch("住所"));
        builder.AddComponentParameter(4, "EmptyGuideText", "※ 郵便番号・住所・カナで検索すると一覧が表示されます。");
        builder.AddComponentParameter(5, "SearchOnEmptyKeyword", false);
        builder.AddComponentParameter(6, "ShowDivider", false);
        builder.AddComponentParameter(7, "LastColumnMinWidth", null);
        // The `d` suffix makes the boxed value a double rather than an int, because parameter
        // values are matched by runtime type.
        builder.AddComponentParameter(8, "DebounceInterval", 250d);
        builder.AddComponentParameter(9, "InitialMode", NsKeywordMode.Any);
        builder.AddComponentParameter(10, "AnyLabel", "いずれか");
        builder.AddComponentParameter(11, "AllLabel", "すべて");
        builder.AddComponentParameter(12, "AllFirst", false);
        builder.AddComponentParameter(13, "AnyTooltip", null);
        builder.AddComponentParameter(14, "AllTooltip", null);
        builder.AddComponentParameter(15, "Columns", _columns);
        // The lambda adapts `SearchAsync` to the exact `Func` type the inner page expects. Keyword
        // and mode arrive as strings and go to the service unchanged.
        builder.AddComponentParameter(16, "Search",
            new Func<string, string, Task<IReadOnlyList<AddressDto>>>((keyword, mode) => AddressSearch.SearchAsync(keyword, mode)));
        // The explicit cast fixes the delegate type to `Func<AddressDto, string>` before it is
        // boxed as a parameter value.
        builder.AddComponentParameter(17, "KeyOf", (Func<AddressDto, string>)KeyOf);
        builder.AddComponentParameter(18, "InitialKeyword", InitialKeyword);
        builder.AddComponentParameter(19, "OwnerWindowId", OwnerWindowId);
        builder.AddComponentParameter(20, "OnSelected", OnSelected);
        builder.AddComponentParameter(21, "OnClosedWithoutSelection", OnClosedWithoutSelection);
        builder.CloseComponent();
    }

    // 住所は複数が同じ郵便番号を持つため、郵便番号は選択キーにできない。
    // よって行を一意に指す複合キーを返す。
    private static string KeyOf(AddressDto a) => $"{a.郵便番号}|{a.住所1}|{a.住所2}";
}
