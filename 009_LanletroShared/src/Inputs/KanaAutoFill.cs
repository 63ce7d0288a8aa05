using Lanletro.Shared.Extensions;

namespace Lanletro.Shared.Inputs;

/// <summary>
/// カナ欄への半角カタカナ自動補完（入力支援 — CS-006）。
///
/// 呼び出し側が漢字欄の値を半角カタカナへ変換して「新しい区切り値」として渡す想定。
/// 本クラスは既存カナへの〈追記・上限クランプ〉だけを扱う純粋関数。
/// セグメント区切りの半角スペースは追記しない。
/// </summary>
public static class KanaAutoFill
{
    /// <summary>新しい区切りセグメントを <paramref name="current"/> へ追記し上限内に収める。
    /// セグメント区切りの半角スペースは追記しない。
    ///
    /// 既存値が空のとき、<paramref name="segment"/> が空白のみなら現状を返す
    /// （何もしない）。空白のみのセグメントを先頭に漏らさないため。
    ///
    /// <paramref name="maxBytes"/> が 0 以下なら上限クランプは行わない。</summary>
    public static string Append(string? current, string? segment, int maxBytes)
    {
        var existing = current ?? "";
        // A null or empty segment leaves the existing value unchanged, null becoming empty.
        if (string.IsNullOrEmpty(segment)) return existing;
        // 既存が空のとき空白セグメントは何もしない（先頭に空白を漏らさない）。
        if (existing.Length == 0 && string.IsNullOrWhiteSpace(segment)) return existing;

        var joined = existing + segment;
        // A zero or negative limit means the joined text is returned uncut.
        if (maxBytes <= 0) return joined;
        // 末尾切り取りなので、セグメントの途中で切られた片割れが末尾に残り得る。
        return joined.ByteLeft(maxBytes);
    }
}
