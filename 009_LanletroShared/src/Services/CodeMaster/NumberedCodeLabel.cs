using System.Collections.Generic;

namespace Lanletro.Shared.Services.CodeMaster;

/// <summary>
/// コードマスタ由来の選択肢について、表示形式 <c>番号. 名称</c>（ドット＋半角1スペース）を算出する共通ロジック。
/// </summary>
public static class NumberedCodeLabel
{
    /// <summary>番号と名称の区切り（ドット ＋ 半角1スペース）。</summary>
    private const string NumberSuffix = ". ";

    /// <summary>番号（1始まりの一覧上の行番号）と名称から、表示形式 <c>番号. 名称</c> を作る。</summary>
    private static string Format(int number, string name) => number + NumberSuffix + name;

    /// <summary>
    /// 指定したコードについて <c>番号. コードマスタ名称</c> 形式の表示を返す。
    /// <paramref name="orderedOptions"/> は「入力候補に表示した順序」の一覧。
    /// 一覧にコードが見つからなければコードをそのまま返す。
    /// </summary>
    public static string Resolve(IEnumerable<KeyValuePair<string, string>> orderedOptions, string code)
    {
        // An empty code gives an empty label, not "0. ".
        if (string.IsNullOrEmpty(code)) return "";
        var i = 0;
        // The number is the 1-based position in the order given, not the code. For example,
        // options ("05","A"),("99","B") with code "99" give "2. B".
        foreach (var option in orderedOptions)
        {
            i++;
            if (option.Key == code) return Format(i, option.Value);
        }
        // On no match the raw code is returned, and the whole sequence has been enumerated.
        return code;
    }
}
