/*
 * Filters a fixed sample list in memory and has the same SearchAsync signature as the API base.
 * Subclasses supply the rows and, for each row, the column values to test. The keyword is split
 * into tokens. A row is kept only when every token matches at least one of its columns.
 */
namespace Lanletro.Shared.Services.OfficeSearch;

/// <summary>
/// SystemDB を持たない環境用のインメモリ サンプル検索の共用ベース。
/// システムデータベースを取得できなかった場合はこのサンプルデータを表示する。
/// </summary>
public abstract class InMemoryOfficeSearchServiceBase<TDto> : IOfficeSearchService<TDto>
{
    protected abstract IReadOnlyList<TDto> Samples { get; }

    /// <summary>検索対象のカラム値を返す。</summary>
    protected abstract IEnumerable<string> SearchableColumns(TDto row);

    /// <inheritdoc />
    public Task<IReadOnlyList<TDto>> SearchAsync(string keyword, string mode = "any")
    {
        IEnumerable<TDto> rows = Samples;

        // 半角・全角空白で分割し、すべての token に一致する行に絞り込む。
        var tokens = (keyword ?? "").Trim().Split([' ', '　'], StringSplitOptions.RemoveEmptyEntries);
        // A null, empty or whitespace-only keyword yields no tokens, so every sample row is
        // returned.
        if (tokens.Length > 0)
        {
            // Only "all", in any case, switches to prefix matching. "any" or any other value uses
            // a case-insensitive substring match.
            var isPrefix = string.Equals(mode, "all", StringComparison.OrdinalIgnoreCase);
            rows = rows.Where(r => tokens.All(t => Matches(r, t, isPrefix)));
        }

        // The deferred Where runs here and is copied into a new list, so the result is complete
        // before the task is returned.
        return Task.FromResult<IReadOnlyList<TDto>>([.. rows]);
    }

    /// <summary>いずれかのカラムが token を含む（prefix 指定時は token で始まる）かを判定する。</summary>
    private bool Matches(TDto row, string token, bool prefix)
        => SearchableColumns(row).Any(col =>
            col is not null && (prefix
                ? col.StartsWith(token, StringComparison.OrdinalIgnoreCase)
                : col.Contains(token, StringComparison.OrdinalIgnoreCase)));
}
