/*
 * Looks up a trimmed input code in a code-to-name map and returns a not-exists message, or null
 * when the code is found, blank, or the map is null or empty.
 */
using System;
using System.Collections.Generic;

namespace Lanletro.Shared.Messages;

/// <summary>
/// 画面表示用の「名称付きコード」マップで、入力値が存在するかを検査する共通ヘルパ。
/// 空入力はここでは弾かない（空許容/必須は別で判断）。マップ未ロード時もここでは弾かない（別で取得失敗メッセージを出す想定）。
/// </summary>
public static class MasterCodeExistence
{
    /// <summary>
    /// マップに存在しない場合は <see cref="MsgText.NotExists"/> を返す。存在するか未チェック時は <c>null</c>。
    /// 値は前後空白を除いて照合する。
    /// </summary>
    public static string? Validate(string code, IReadOnlyDictionary<string, string> map, string label)
    {
        if (string.IsNullOrWhiteSpace(code))
        {
            return null;
        }
        if (map == null || map.Count == 0)
        {
            return null;
        }
        // Only leading and trailing whitespace is removed, and the lookup uses the map's own key
        // comparer, so " A01 " matches the key "A01".
        if (!map.ContainsKey(code.Trim()))
        {
            return MsgText.NotExists(label);
        }
        return null;
    }
}
