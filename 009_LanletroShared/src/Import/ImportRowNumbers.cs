namespace Lanletro.Shared.Import;

/// <summary>データ行の位置からファイル上の行番号を引く。</summary>
public static class ImportRowNumbers
{
    /// <summary>行番号の一覧が無い・足りないときは、見出しを 1 行目として index + 2 行目とみなす。</summary>
    public static int At(IReadOnlyList<int>? rowNumbers, int index) =>
        rowNumbers is not null && index >= 0 && index < rowNumbers.Count
            ? rowNumbers[index]
            : index + 2;
}
