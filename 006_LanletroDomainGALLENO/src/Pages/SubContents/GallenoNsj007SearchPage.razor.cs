/*
 * Renders a municipality search sub-window by handing fixed labels, three result columns and a
 * search delegate to the generic MasterSearch window component. It passes the parent's initial
 * keyword, owner window id and callbacks straight through. Columns are built once in OnInitialized
 * and reused on every render. A search splits the keyword into tokens, looks each one up in
 * parallel, and keeps only the rows whose organisation code appears in every token's results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Lanletro.Domain.GALLENO.Fields;
using Lanletro.Domain.GALLENO.Services.Geography;
using Lanletro.Domain.GALLENO.Services.MasterCache;
using Lanletro.Shared;
using Lanletro.Shared.Components.MasterSearch;
using Lanletro.Shared.Messages;
using Lanletro.Shared.SubWindows;

namespace Lanletro.Domain.GALLENO.Pages.SubContents
{
    /// <summary>
    /// GALLENO-NSJ-007 市区町村検索コンテンツページ。
    /// MasterSearch の検索窓部品を表示する。
    /// </summary>
    [SubWindowMinSize(640, 360)]
    public class GallenoNsj007SearchPage : ComponentBase
    {
        [Inject] private IStaticMasterCache MasterCache { get; set; }

        [Inject] private IGeographyService Geography { get; set; }

        /// <summary>
        /// 検索窓へ初期表示するキーワード。
        /// </summary>
        [Parameter] public string InitialKeyword { get; set; }

        /// <summary>
        /// 候補を確定したときに親へ返すコールバック。
        /// </summary>
        [Parameter] public Func<GeographyOptionDto, Task> OnSelected { get; set; }

        /// <summary>
        /// 選択なしに閉じるときのコールバック。
        /// </summary>
        [Parameter] public Func<Task> OnClosedWithoutSelection { get; set; }

        /// <summary>
        /// 検索窓の親サブウィンドウ id。
        /// </summary>
        [Parameter] public Guid OwnerWindowId { get; set; }

        /// <summary>
        /// Starts as an empty array so the field is never null; OnInitialized replaces it before
        /// the first render.
        /// </summary>
        private IReadOnlyList<NsMasterSearchColumn<GeographyOptionDto>> _columns = Array.Empty<NsMasterSearchColumn<GeographyOptionDto>>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var codeLabel = LocalGovOrgFields.Code.Display;
            var nameLabel = LocalGovOrgFields.Name.Display;

            // The sequence numbers 0 to 12 are fixed literals that Blazor's render diffing depends
            // on, so keep them stable when adding or reordering parameters.
            builder.OpenComponent<NsMasterSearchWindowPage<GeographyOptionDto>>(0);
            builder.AddComponentParameter(1, "Title", codeLabel + "検索");
            builder.AddComponentParameter(2, "Placeholder", codeLabel + "・都道府県・" + nameLabel + "で検索");
            builder.AddComponentParameter(3, "NotFoundMessage", MsgText.NoMatch("市区町村"));
            builder.AddComponentParameter(4, "EmptyGuideText", $"※ {codeLabel}・都道府県・{nameLabel}で検索すると一覧が表示されます。");
            // SearchAsync also returns an empty list for a blank or all-space keyword, so an empty
            // search yields no rows either way.
            builder.AddComponentParameter(5, "SearchOnEmptyKeyword", false);
            builder.AddComponentParameter(6, "Columns", _columns);
            builder.AddComponentParameter(7, "Search", new Func<string, string, Task<IReadOnlyList<GeographyOptionDto>>>(SearchAsync));
            // Rows are keyed by 団体コード, the same key SearchAsync and SearchTokenAsync use to
            // intersect and deduplicate results.
            builder.AddComponentParameter(8, "KeyOf", new Func<GeographyOptionDto, string>(x => x.団体コード));
            builder.AddComponentParameter(9, "InitialKeyword", InitialKeyword);
            builder.AddComponentParameter(10, "OwnerWindowId", OwnerWindowId);
            builder.AddComponentParameter(11, "OnSelected", OnSelected);
            builder.AddComponentParameter(12, "OnClosedWithoutSelection", OnClosedWithoutSelection);
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            _columns = new[]
            {
                new NsMasterSearchColumn<GeographyOptionDto>
                {
                    ItemId = "GEO_CODE",
                    Title = LocalGovOrgFields.Code.Display,
                    FieldName = LocalGovOrgFields.Code.DbKey,
                    Get = x => x.団体コード
                },
                new NsMasterSearchColumn<GeographyOptionDto>
                {
                    ItemId = "GEO_PREF",
                    Title = "都道府県",
                    FieldName = "都道府県",
                    Get = x => PrefNameOf(x.団体コード)
                },
                new NsMasterSearchColumn<GeographyOptionDto>
                {
                    ItemId = "GEO_NAME",
                    Title = LocalGovOrgFields.Name.Display,
                    FieldName = LocalGovOrgFields.Name.DbKey,
                    Get = x => x.団体名 ?? ""
                }
            };
        }

        /// <summary>
        /// Takes the first two characters of the code as the prefecture key, e.g. "131016" looks up
        /// "13". Null, empty or one-character codes return "" so Substring never throws.
        /// </summary>
        private string PrefNameOf(string 団体コード)
        {
            if (string.IsNullOrEmpty(団体コード) || 団体コード.Length < 2) return "";
            return MasterCache.PrefName(団体コード.Substring(0, 2));
        }

        private async Task<IReadOnlyList<GeographyOptionDto>> SearchAsync(string keyword, string mode)
        {
            var tokens = (keyword ?? "").Trim().Split(new[] { ' ', '　' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length == 0) return Array.Empty<GeographyOptionDto>();

            // Task.WhenAll keeps results in token order, so the first token's list seeds the
            // result and its row order is preserved.
            var lists = await Task.WhenAll(tokens.Select(t => SearchTokenAsync(t, mode)));
            IEnumerable<GeographyOptionDto> merged = lists[0];
            for (int i = 1; i < lists.Length; i++)
            {
                // Each filter captures its own list in a local. A lambda reading lists[i] would
                // see i equal to lists.Length when the deferred query runs, and go out of range.
                var current = lists[i];
                merged = merged.Where(r => current.Any(o => o.団体コード == r.団体コード));
            }
            // Materialises the deferred chain of Where filters exactly once.
            return merged.ToList();
        }

        private async Task<IReadOnlyList<GeographyOptionDto>> SearchTokenAsync(string token, string mode)
        {
            var direct = await Geography.SearchAsync(token, mode);

            // 2文字以上なら都道府県マスタからその文字を含む都道府県を特定し、該当市区町村を統合。
            if (token.Length < 2) return direct;

            // Only runs for tokens of two or more characters. It finds prefectures whose cached
            // name contains the token, ignoring case; e.g. "京都" matches both 京都府 and 東京都.
            var matchingPrefs = MasterCache.PrefMap
                .Where(kv => kv.Value.Contains(token, StringComparison.OrdinalIgnoreCase))
                .Select(kv => kv.Key)
                .ToList();

            if (matchingPrefs.Count == 0) return direct;

            // Looks up each matching prefecture key in parallel with mode "all", regardless of the
            // caller's mode.
            var prefResults = await Task.WhenAll(matchingPrefs.Select(c => Geography.SearchAsync(c, "all")));
            // Direct hits come first, and GroupBy keeps the first row per code, so a municipality
            // found both ways appears once.
            return direct.Concat(prefResults.SelectMany(r => r))
                         .GroupBy(r => r.団体コード)
                         .Select(g => g.First())
                         .ToList();
        }

    }
}
