/*
 * Renders a fixed CSS-grid table of union health-insurance rates: a corner cell, a row of group
 * headings, a row of item names, one label per burden row, and a cell for every item and row pair.
 * The host supplies cell content through the Cell fragment and extra classes through CellClass.
 * The cell that IsStructurallyEmpty reports renders a dash instead. Column widths and ModalWidth
 * are built as static CSS calc strings from character counts, so a seven-character rate and the
 * longest heading both fit. ValueOf maps each item to its field on SyahoRateBurden.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Lanletro.Domain.CMN.Services.KenpoUnion;

namespace Lanletro.Domain.CMN.Components.RateGrid
{
    public class KenpoUnionRateGrid : ComponentBase
    {
        /// <summary>
        /// Array order is column order, with item i placed in grid column i + 2.
        /// </summary>
        internal static readonly KenpoUnionRateItem[] Items =
        {
            KenpoUnionRateItem.健康保険率,
            KenpoUnionRateItem.調整保険率,
            KenpoUnionRateItem.小計,
            KenpoUnionRateItem.介護保険率,
            KenpoUnionRateItem.支援金率,
            KenpoUnionRateItem.合計,
            KenpoUnionRateItem.特定保険料率,
            KenpoUnionRateItem.賞与健保率,
            KenpoUnionRateItem.賞与介護率,
            KenpoUnionRateItem.賞与支援金率,
        };

        /// <summary>
        /// Row r is placed in grid row r + 3, because rows 1 and 2 hold the headings.
        /// </summary>
        internal static readonly KenpoUnionRateRow[] Rows =
        {
            KenpoUnionRateRow.事業主,
            KenpoUnionRateRow.従業員,
            KenpoUnionRateRow.合計,
        };

        /// <summary>
        /// The spans add up to 3+1+1+1+1+3 = 10, matching Items.Length, so each group heading sits
        /// over its items.
        /// </summary>
        internal static readonly (string Label, int Span)[] Groups =
        {
            ("健康保険", 3),
            ("介護保険", 1),
            ("子ども子育て支援金", 1),
            ("合計", 1),
            ("特定保険料率（被扶養者負担分）", 1),
            ("賞与", 3),
        };

        public const int RateIntegerDigits = 3;

        public const int RateDecimalPlaces = 3;

        public const string CellInputPaddingSide = "0.25rem";

        /// <summary>
        /// 3 + 1 + 3 = 7 characters, e.g. "123.456" with the separator counted as one.
        /// </summary>
        public const int RateCharacters =
            RateIntegerDigits + 1 + RateDecimalPlaces;

        public const string HeadFontSize = "0.8125rem";

        public const string HeadPadding = "0.5rem";

        public const string RowLabelPadding = "0.75rem";

        /// <summary>
        /// Multiplied by label length and font size to estimate heading and row-label text width.
        /// </summary>
        public const string CharAdvanceFactor = "1.00938";

        public const string CellPadding = "0.5rem";

        public const string GridLines = "12px";

        public const string ModalBodyPadding = "4.375rem";

        public const string ModalWidthCap = "100%";

        /// <summary>
        /// Measures the enum member names as they are rendered; the longest items have 6
        /// characters, such as 特定保険料率.
        /// </summary>
        public static readonly int LongestItemLabelChars =
            Items.Max(i => i.ToString().Length);

        /// <summary>
        /// All three row names have at most 3 characters.
        /// </summary>
        public static readonly int LongestRowLabelChars =
            Rows.Max(r => r.ToString().Length);

        public static readonly string ReadTextRightOffset = CellInputPaddingSide;

        private static readonly string InputIntrinsicWidth =
            $"calc({RateCharacters} * 1ch + "
            + $"2 * {CellInputPaddingSide} + 3px)";

        /// <summary>
        /// The +HeadPadding and −HeadPadding terms cancel, leaving the estimated heading text width
        /// plus 1px.
        /// </summary>
        private static readonly string HeadMinimumInputWidth =
            $"calc({LongestItemLabelChars} * {CharAdvanceFactor} * {HeadFontSize} + "
            + $"{HeadPadding} + 1px - {HeadPadding})";

        /// <summary>
        /// CSS max picks the wider of the 7-character input and the longest item heading.
        /// </summary>
        public static readonly string CellInputWidth =
            $"max({InputIntrinsicWidth}, {HeadMinimumInputWidth})";

        public static readonly string LabelColumnWidth =
            $"calc({LongestRowLabelChars} * {CharAdvanceFactor} * 1em + "
            + $"{RowLabelPadding} + 1px)";

        public static readonly string ItemColumnWidth =
            $"calc({CellInputWidth} + {CellPadding})";

        /// <summary>
        /// One label column, then 10 item columns, plus 12px for the grid lines.
        /// </summary>
        public static readonly string GridWidth =
            $"calc({LabelColumnWidth} + "
            + $"{Items.Length} * {ItemColumnWidth} + {GridLines})";

        /// <summary>
        /// Adds the modal body padding but never exceeds the container width.
        /// </summary>
        public static readonly string ModalWidth =
            $"min(calc({GridWidth} + {ModalBodyPadding}), {ModalWidthCap})";

        [Parameter, EditorRequired]
        public RenderFragment<KenpoUnionRateCell> Cell { get; set; } = default!;

        /// <summary>
        /// Optional; when null, cells get only the "kr-cell " class.
        /// </summary>
        [Parameter] public Func<KenpoUnionRateCell, string> CellClass { get; set; } = default!;

        /// <summary>
        /// Only 特定保険料率 on the 事業主 and 合計 rows is empty; the 従業員 row of that item still gets an
        /// input cell.
        /// </summary>
        public static bool IsStructurallyEmpty(KenpoUnionRateCell cell)
            => cell.Item == KenpoUnionRateItem.特定保険料率
               && cell.Row != KenpoUnionRateRow.従業員;

        public static string CellAriaLabel(KenpoUnionRateCell cell)
            => $"{cell.Row} {cell.Item}";

        /// <summary>
        /// The discard arm covers 賞与支援金率 and also any value not listed above.
        /// </summary>
        public static decimal ValueOf(SyahoRateBurden burden, KenpoUnionRateItem item)
            => item switch
            {
                KenpoUnionRateItem.健康保険率 => burden.健保料率,
                KenpoUnionRateItem.調整保険率 => burden.調整料率,
                KenpoUnionRateItem.小計 => burden.小計料率,
                KenpoUnionRateItem.介護保険率 => burden.介護料率,
                KenpoUnionRateItem.支援金率 => burden.支援料率,
                KenpoUnionRateItem.合計 => burden.合計料率,
                KenpoUnionRateItem.特定保険料率 => burden.特定料率,
                KenpoUnionRateItem.賞与健保率 => burden.賞与料率,
                KenpoUnionRateItem.賞与介護率 => burden.賞与介護料率,
                _ => burden.賞与支援料率,
            };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "kr-scroll");
            // Clicks inside the grid do not bubble to enclosing elements.
            builder.AddEventStopPropagationAttribute(2, "onclick", true);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "kr-body");
            builder.AddMarkupContent(5, "<div class=\"kr-note\">(単位：1／1000)</div>");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "kr-grid");
            builder.AddAttribute(8, "style",
                $"grid-template-columns: {LabelColumnWidth} repeat({Items.Length}, {ItemColumnWidth});");
            // The corner spans both heading rows above the row-label column.
            builder.AddMarkupContent(9,
                "<div class=\"kr-head kr-corner\" style=\"grid-row: 1 / span 2; grid-column: 1;\"></div>");

            // Starts at 2 because column 1 holds the row labels; tracing the groups gives 2–4, 5,
            // 6, 7, 8 and 9–11.
            var column = 2;
            foreach (var (label, span) in Groups)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "kr-head kr-group");
                builder.AddAttribute(12, "style", $"grid-row: 1; grid-column: {column} / span {span};");
                builder.AddContent(13, label);
                builder.CloseElement();
                column += span;
            }

            for (var i = 0; i < Items.Length; i++)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "kr-head kr-item");
                builder.AddAttribute(16, "style", $"grid-row: 2; grid-column: {i + 2};");
                // Adding the enum value renders its member name as the heading text.
                builder.AddContent(17, Items[i]);
                builder.CloseElement();
            }

            for (var r = 0; r < Rows.Length; r++)
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "kr-head kr-rowlabel");
                builder.AddAttribute(20, "style", $"grid-row: {r + 3}; grid-column: 1;");
                builder.AddContent(21, Rows[r]);
                builder.CloseElement();
            }

            // Items form the outer loop, so cells appear column by column in DOM order; explicit
            // grid-row and grid-column keep the visual layout in rows.
            for (var i = 0; i < Items.Length; i++)
            {
                for (var r = 0; r < Rows.Length; r++)
                {
                    var cell = new KenpoUnionRateCell(Items[i], Rows[r]);
                    var style = $"grid-row: {r + 3}; grid-column: {i + 2};";

                    if (IsStructurallyEmpty(cell))
                    {
                        builder.OpenElement(22, "div");
                        builder.AddAttribute(23, "class", "kr-cell kr-na");
                        builder.AddAttribute(24, "style", style);
                        builder.AddAttribute(25, "data-kr-item", cell.Item);
                        builder.AddAttribute(26, "data-kr-row", cell.Row);
                        builder.AddMarkupContent(27, "—");
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(28, "div");
                        // Appends whatever class CellClass returns for this item and row.
                        builder.AddAttribute(29, "class", "kr-cell " + CellClass?.Invoke(cell));
                        builder.AddAttribute(30, "style", style);
                        builder.AddAttribute(31, "data-kr-item", cell.Item);
                        builder.AddAttribute(32, "data-kr-row", cell.Row);
                        builder.OpenElement(33, "div");
                        builder.AddAttribute(34, "class", "kr-value");
                        // Invokes the host fragment for this cell inside a kr-value wrapper.
                        builder.AddContent(35, Cell(cell));
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
            }

            // Closes the grid, body and scroll containers in the reverse order they were opened.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
