/*
 * Writes a chosen category code into a grid cell. It picks a raw text value that the field's
 * raw-to-code map resolves back to that code, then records the map entry and a display label.
 * Apply checks the code against the options, creates the per-field maps on first use, and skips a
 * re-selection of the same code. ResolveRawValue picks the raw value, and IsFreeFor rejects any
 * candidate already owned by a different code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Services.CodeMaster;

namespace Lanletro.Shared.Import;

// グリッド編集で選んだ区分の選択肢を行ごとにセルへ書き込む際の純ロジック。
// 選択肢は生値→コードの対応表 (KubunChoices) に持たせる。
public static class ImportKubunCellEdit
{
    // 区分セルの未設定を表す生値。
    public const string UnsetRawValue = "";

    // 選択したコードに対応する生値を得る。名称が空ならコードのみを返す。
    // 名称が他のコードの生値と衝突しなければ名称をそのまま使い、衝突する場合は
    // "code. name" とし、なお衝突すれば末尾にスペースを足して一意にする。
    public static string ResolveRawValue(
        string code,
        string name,
        IReadOnlyDictionary<string, string>? choices)
    {
        if (string.IsNullOrEmpty(code)) return UnsetRawValue;
        if (string.IsNullOrWhiteSpace(name)) return code;
        // A name is reused as the raw value when no key exists for it or its key already maps to
        // this same code.
        if (IsFreeFor(name, code, choices)) return name;

        var raw = $"{code}. {name}";
        // Example: for code 02 with name 本社, where 本社 already maps to 01, the candidate becomes
        // "02. 本社"; if that also belongs to another code, spaces are appended one at a time until
        // the key is free.
        while (!IsFreeFor(raw, code, choices))
        {
            raw += " ";
        }
        return raw;
    }

    // 生値が別のコードへ解決される既存キーと衝突しないか検査する
    // (同じコードに対応するキーとの一致は衝突としない)。
    private static bool IsFreeFor(string raw, string code, IReadOnlyDictionary<string, string>? choices)
        => choices is null
           || !choices.TryGetValue(raw, out var owner)
           || string.Equals(owner, code, StringComparison.Ordinal);

    // 行の区分セルの値を指定コードへ書き込み、書き込んだ生値を返す。コードが空なら未設定値、
    // 不正なコード・同じコードの再選択なら null を返す。生値→コードの選択肢 (choices) と
    // 生値ラベル (labels) を併せて更新する。
    public static string? Apply(
        ImportMasterField field,
        string code,
        IReadOnlyList<CodeMasterOptionDto> options,
        string currentRaw,
        Dictionary<string, Dictionary<string, string>> choices,
        Dictionary<string, Dictionary<string, string>> labels)
    {
        // An empty code returns the unset value and leaves both dictionaries unchanged.
        if (string.IsNullOrEmpty(code)) return UnsetRawValue;
        var opt = options.FirstOrDefault(o => o.Code == code);
        if (opt is null) return null; // 不正なコードは書かない

        var map = MapFor(choices, field.Id);
        // If the cell's current raw value already resolves to the chosen code, nothing is written
        // and null is returned.
        if (map.TryGetValue(currentRaw, out var current) &&
            string.Equals(current, code, StringComparison.Ordinal))
        {
            return null; // 同じコードを再選択しただけ
        }
        var raw = ResolveRawValue(code, opt.Name, map);
        // Both the caller's dictionaries are changed here, so later calls see this raw value as
        // owned by this code.
        map[raw] = code;
        MapFor(labels, field.Id)[raw] = OptionLabel(field, opt);
        return raw;
    }

    private static Dictionary<string, string> MapFor(
        Dictionary<string, Dictionary<string, string>> outer, string fieldId)
    {
        if (!outer.TryGetValue(fieldId, out var map))
        {
            // The chained assignment stores the new map and keeps it for the return.
            outer[fieldId] = map = new();
        }
        return map;
    }

    // 生値ラベルの文言。KubunLabelWithCode の項目はコード + 名称、それ以外は名称のみ。
    public static string OptionLabel(ImportMasterField field, CodeMasterOptionDto option)
        => field.KubunLabelWithCode ? $"{option.Code} {option.Name}" : option.Name;
}
