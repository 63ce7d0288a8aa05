/*
 * Renders a panel with one button that runs a non-destructive dry-run comparison through the
 * injected IMigrationVerifier and shows the outcome. RunAsync drives all state: it clears the
 * previous outcome, sets _busy, feeds progress reports into the status text and progress bar, then
 * stores the per-table results and NG count, or an error message. BuildRenderTree reads those same
 * fields on every render, so the view is a projection of them. While busy it shows a spinner and
 * status; once results exist it shows a summary chip and a per-table count table; when an error is
 * set it shows an alert. Only one run is active at a time, guarded by _busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lanletro.Domain.DataMigration.Services.Abstractions;
using Lanletro.Domain.DataMigration.Services.Api.Dtos;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Components.Loading;

namespace Lanletro.Domain.DataMigration.Components;

/// <summary>
/// 旧運用DB(Access)を再読込して <b>送らない</b> ドライラン突合を走らせ、結果を画面に出すパネル。
/// </summary>
/// <remarks>
/// <para>
/// 突合は <i>非破壊</i> で、<b>何回でも実行できる</b>。
/// </para>
/// <para>
/// 見る順は「状態 → テーブル毎の件数表」。OK テーブルは緑、NG は赤。
/// 件数は、整形後想定 / 次世代DB実データ: 件数 / 欠落(旧にあり次世代に無い)/ 余剰(その逆)。
/// 値相違は欠落+余剰の対で現れる旨をパネル文言にも明示する。詳細ログはサーバ側 (Debug)。
/// </para>
/// <para>
/// 比較対象から除く列は採番SEQ・FK-SEQ・監査・削除列。
/// 整形ロジック自体の業務的正しさは対象外 (旧アプリとの目視確認で担保する領域)。
/// </para>
/// </remarks>
public class MigrationVerifyPanel : ComponentBase
{
    /// <summary>
    /// Raw SVG markup passed as the Glyph parameter of NsButton; OkGlyph and NgGlyph below are
    /// passed the same way to NsIcon in the result rows.
    /// </summary>
    private const string RunGlyph =
        "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M20,3H4C2.9,3,2,3.9,2,5v14c0,1.1,0.9,2,2,2h16c1.1,0,2-0.9,2-2V5 C22,3.9,21.1,3,20,3z M10,17H5v-2h5V17z M10,13H5v-2h5V13z M10,9H5V7h5V9z M14.82,15L12,12.16l1.41-1.41l1.41,1.42L17.99,9 l1.42,1.42L14.82,15z\" fill-rule=\"evenodd\"/></g></g>";

    private const string OkGlyph =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>";

    private const string NgGlyph =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-2h2v2zm0-4h-2V7h2v6z\"/>";

    [Inject] private IMigrationVerifier Verifier { get; set; } = default!;
    [Inject] private ILogger<MigrationVerifyPanel> Logger { get; set; } = default!;

    /// <summary>
    /// _busy disables the button and switches the stack between the spinner/status view and the
    /// summary chip; RunAsync sets it at the start and clears it in its finally.
    /// </summary>
    private bool _busy;
    private string? _error;
    private string _statusText = "";
    /// <summary>
    /// _uploadTotal and _uploadDone mirror the last progress report; the progress bar uses them
    /// only while busy.
    /// </summary>
    private int _uploadTotal;
    private int _uploadDone;
    /// <summary>
    /// Stays null until a run completes; a failed run leaves it null, so the table and chip
    /// disappear and only the alert shows.
    /// </summary>
    private IReadOnlyList<TableVerifyResult>? _results;
    /// <summary>
    /// Count of rows whose Ok is false; it is read only alongside a non-null _results.
    /// </summary>
    private int _ngCount;

    /// <summary>
    /// Sequence numbers are fixed literals so the Blazor diff can match frames between renders; the
    /// numbers inside the foreach repeat for every row, which Blazor accepts in loops, so they
    /// should stay literals rather than computed values.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "debug-section");

        builder.OpenComponent<MudText>(2);
        builder.AddComponentParameter(3, "Typo", Typo.body2);
        builder.AddComponentParameter(4, "Class", "mb-2");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(text =>
        {
            text.AddMarkupContent(6, "Access を再読込し各 exporter で再整形した「送るはずの行」を、");
            text.AddMarkupContent(7, "<strong>非破壊</strong>で次世代DBの実データと 業務列の多重集合で突合します。テーブル毎に OK/NG と件数(期待=shaped / DB実 / 欠落 / 余剰)を表示します。 欠落=期待にあり実に無い / 余剰=その逆。");
            text.AddMarkupContent(8, "<strong>値相違は「欠落+余剰」の対</strong>で現れます。 詳細な不一致行はサーバログ (Debug) に出力します。<br> ※ 採番SEQ・FK-SEQ・監査・削除列は比較対象外。");
            text.AddMarkupContent(9, "<strong>整形ロジック自体の業務的正しさは対象外</strong> (旧アプリとの目視確認で担保)。何回でも実行できます。");
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudStack>(11);
        builder.AddComponentParameter(12, "Row", true);
        builder.AddComponentParameter(13, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(14, "Spacing", 2);
        builder.AddComponentParameter(15, "Class", "mb-2");
        builder.AddComponentParameter(16, "Wrap", (Wrap?)Wrap.Wrap);
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<NsButton>(18);
            stack.AddComponentParameter(19, "Variant", Variant.Filled);
            stack.AddComponentParameter(20, "Color", Color.Primary);
            stack.AddComponentParameter(21, "ButtonType", ButtonType.Button);
            stack.AddComponentParameter(22, "Text", "全テーブル検証");
            stack.AddComponentParameter(23, "Glyph", RunGlyph);
            stack.AddComponentParameter(24, "IconColor", "#FFFFFF");
            // The EventCallback targets this component, so Blazor re-renders it when RunAsync
            // first yields and again when it completes; that is how _busy and the final results
            // reach the screen without a StateHasChanged at the end of RunAsync.
            stack.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RunAsync));
            // Disabling is one guard; RunAsync also returns early when _busy is set, which covers
            // a second click that arrives before the disabled state has rendered.
            stack.AddComponentParameter(26, "Disabled", _busy);
            stack.CloseComponent();

            if (_busy)
            {
                stack.OpenComponent<MudProgressCircular>(27);
                stack.AddComponentParameter(28, "Indeterminate", true);
                stack.AddComponentParameter(29, "Size", Size.Small);
                stack.CloseComponent();

                stack.OpenComponent<MudText>(31);
                stack.AddComponentParameter(32, "Typo", Typo.button);
                stack.AddAttribute(33, "ChildContent", (RenderFragment)(status => status.AddContent(34, _statusText)));
                stack.CloseComponent();
            }
            else if (_results != null)
            {
                // Copying the field into a local gives the deferred RenderFragment the same
                // non-null snapshot that the surrounding check saw.
                var results = _results;
                stack.OpenComponent<MudChip<string>>(35);
                // Green when no table is NG, red otherwise.
                stack.AddComponentParameter(36, "Color", (Color?)(_ngCount == 0 ? Color.Success : Color.Error));
                stack.AddComponentParameter(37, "Variant", (Variant?)Variant.Filled);
                stack.AddComponentParameter(38, "Size", (Size?)Size.Small);
                // With 12 tables and 3 NG the chip reads "9/12 OK ・ NG 3"; with 0 NG it reads "全
                // 12 テーブル OK".
                stack.AddAttribute(39, "ChildContent", (RenderFragment)(chip => chip.AddContent(40,
                    _ngCount == 0
                        ? $"全 {results.Count} テーブル OK"
                        : $"{results.Count - _ngCount}/{results.Count} OK ・ NG {_ngCount}")));
                stack.CloseComponent();
            }
        }));
        builder.CloseComponent();

        // A positive total is required, so the bar stays hidden between the start of a run and the
        // first progress report, while _uploadTotal is still 0.
        if (_busy && _uploadTotal > 0)
        {
            builder.OpenComponent<NsProgressBar>(41);
            builder.AddComponentParameter(42, "Current", (int?)_uploadDone);
            builder.AddComponentParameter(43, "Total", (int?)_uploadTotal);
            builder.AddComponentParameter(44, "Class", "mb-2");
            builder.CloseComponent();
        }

        if (!string.IsNullOrEmpty(_error))
        {
            var error = _error;
            builder.OpenComponent<MudAlert>(45);
            builder.AddComponentParameter(46, "Severity", Severity.Error);
            builder.AddComponentParameter(47, "Dense", true);
            builder.AddComponentParameter(48, "Class", "mb-2");
            builder.AddAttribute(49, "ChildContent", (RenderFragment)(alert => alert.AddContent(50, error)));
            builder.CloseComponent();
        }

        if (_results != null)
        {
            var results = _results;
            builder.OpenComponent<MudSimpleTable>(51);
            builder.AddComponentParameter(52, "Dense", true);
            builder.AddComponentParameter(53, "Hover", true);
            builder.AddComponentParameter(54, "Bordered", true);
            builder.AddComponentParameter(55, "Class", "verify-table");
            builder.AddAttribute(56, "ChildContent", (RenderFragment)(table =>
            {
                // The header is static markup; its eight columns must stay in the same order as
                // the eight td cells emitted per row below.
                table.AddMarkupContent(57,
                    "<thead><tr><th style=\"width:3rem;\">状態</th>"
                    + "<th>テーブル</th>"
                    + "<th class=\"num\">期待</th>"
                    + "<th class=\"num\">DB実</th>"
                    + "<th class=\"num\">欠落</th>"
                    + "<th class=\"num\">余剰</th>"
                    + "<th class=\"num\">比較列</th>"
                    + "<th>備考</th></tr></thead>");

                table.OpenElement(58, "tbody");
                foreach (var row in results)
                {
                    table.OpenElement(59, "tr");
                    // row-ng gives failing rows the pale red background defined in the style block
                    // at the end.
                    table.AddAttribute(60, "class", row.Ok ? "row-ok" : "row-ng");

                    table.OpenElement(61, "td");
                    if (row.Ok)
                    {
                        table.OpenComponent<NsIcon>(62);
                        table.AddComponentParameter(63, "Glyph", OkGlyph);
                        table.AddComponentParameter(64, "Color", "#5EAC72");
                        table.AddComponentParameter(65, "Size", "1.25rem");
                        table.CloseComponent();
                    }
                    else
                    {
                        table.OpenComponent<NsIcon>(66);
                        table.AddComponentParameter(67, "Glyph", NgGlyph);
                        table.AddComponentParameter(68, "Color", "#DA696B");
                        table.AddComponentParameter(69, "Size", "1.25rem");
                        table.CloseComponent();
                    }
                    table.CloseElement();

                    table.OpenElement(71, "td");
                    table.AddContent(72, row.LogicalTable);
                    table.CloseElement();

                    table.OpenElement(74, "td");
                    table.AddAttribute(75, "class", "num");
                    table.AddContent(76, row.ExpectedRows);
                    table.CloseElement();

                    table.OpenElement(78, "td");
                    table.AddAttribute(79, "class", "num");
                    table.AddContent(80, row.ActualRows);
                    table.CloseElement();

                    table.OpenElement(82, "td");
                    // A nonzero missing or extra count adds the bad class, making just that cell
                    // bold red; when the count is 0 only a trailing space is added to the class
                    // list.
                    table.AddAttribute(83, "class", "num " + (row.Missing > 0 ? "bad" : ""));
                    table.AddContent(84, row.Missing);
                    table.CloseElement();

                    table.OpenElement(86, "td");
                    table.AddAttribute(87, "class", "num " + (row.Extra > 0 ? "bad" : ""));
                    table.AddContent(88, row.Extra);
                    table.CloseElement();

                    table.OpenElement(90, "td");
                    table.AddAttribute(91, "class", "num");
                    table.AddContent(92, row.ComparedColumns);
                    table.CloseElement();

                    table.OpenElement(94, "td");
                    table.AddAttribute(95, "class", "note");
                    table.AddContent(96, row.Note);
                    table.CloseElement();

                    table.CloseElement();
                }
                table.CloseElement();
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();

        // The style block is emitted after the closing div on every render and is scoped by the
        // verify-table class set on the table above.
        builder.AddMarkupContent(98,
            "<style>\n"
            + "    .verify-table .num { text-align: right; font-variant-numeric: tabular-nums; }\n"
            + "    .verify-table td.bad { color: #d32f2f; font-weight: bold; }\n"
            + "    .verify-table tr.row-ng { background: #fff5f5; }\n"
            + "    .verify-table td.note { color: #b26a00; font-size: 0.8rem; }\n"
            + "</style>");
    }

    /// <summary>
    /// Runs one verification: resets visible state, passes a progress sink to VerifyAllAsync, then
    /// records the results or an error, and clears _busy and the status text in finally.
    /// </summary>
    private async Task RunAsync()
    {
        if (_busy)
        {
            return;
        }

        // All previous output is cleared before the first await, so the render that follows shows
        // only the spinner and 準備中....
        _busy = true;
        _error = null;
        _results = null;
        _statusText = "準備中...";
        _uploadTotal = 0;
        _uploadDone = 0;

        try
        {
            // Progress<T> posts each report to the synchronization context captured here rather
            // than invoking it inline; InvokeAsync then runs StateHasChanged on the component's
            // dispatcher, and its task is discarded so reporting never waits for a render.
            var progress = new Progress<MigrationVerifyProgress>(p =>
            {
                _uploadTotal = p.Total;
                _uploadDone = p.Completed;
                // Running switches the text to the server-side comparison phase; otherwise it
                // shows counts, e.g. Completed 4 and Total 10 give "整形・送信中 (4/10)" followed by the
                // current table name.
                _statusText = p.Running ? "サーバで突合中..." : $"整形・送信中 ({p.Completed}/{p.Total}) {p.CurrentTable}";

                _ = InvokeAsync(StateHasChanged);
            });

            var results = await Verifier.VerifyAllAsync(progress);

            _results = results;
            // Example: results whose Ok values are true, false, true give _ngCount 1.
            _ngCount = results.Count(r => !r.Ok);

            Logger.LogInformation("移行検証パネル: {Total} テーブル / NG={Ng}", results.Count, _ngCount);
        }
        catch (MigrationConflictException conflict)
        {
            // A conflict's message is shown as is and not logged, unlike the general case below,
            // which prefixes a failure text and logs the exception.
            _error = conflict.Message;
        }
        catch (Exception ex)
        {
            _error = $"検証に失敗しました: {ex.Message}";
            Logger.LogError(ex, "移行検証パネルで例外");
        }
        finally
        {
            // Runs on success and failure alike, so the button is re-enabled in every case;
            // _results stays as set above, or null after an exception.
            _busy = false;
            _statusText = "";
        }
    }
}
