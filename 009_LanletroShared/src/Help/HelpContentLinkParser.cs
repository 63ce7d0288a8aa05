/*
 * Splits help body text into an ordered list of plain-text and link segments by scanning for
 * `[label](target)` spans. ScanCandidates yields each well-formed span left to right, and
 * TryMatchAt checks the exact shape at one `[`. TryClassify accepts only http/https URLs or bare
 * file names with an allowed extension. TryResolve then joins file names onto the help directory.
 * Parse keeps rejected spans as literal text. Summarize counts candidates with the same
 * classification, without needing a directory.
 */
using System.Text;

namespace Lanletro.Shared.Help;

/// <summary>
/// F-17: ヘルプコンテンツの <c>[ラベル](遷移先)</c> を解析するパーサ。
/// <para>
/// 文字ごとの手書きスキャンでリンク候補を探索する。
/// </para>
/// <para>
/// 対応リンク形式:
/// <list type="bullet">
/// <item>外部 URL: <c>[ラベル](http://...)</c> / <c>[ラベル](https://...)</c></item>
/// <item>ローカルファイル: <c>[ラベル](報告書.pdf)</c> / <c>[ラベル](一覧表.html)</c></item>
/// </list>
/// 拡張子は PDF / HTML / テキスト系のホワイトリストのみ許可。
/// バックスラッシュ・スラッシュ等を含む文字列はパストラバーサルの可能性があるため、
/// リンク化を拒否し、素朴なテキストとして表示する。
/// </para>
/// </summary>
public static class HelpContentLinkParser
{
    /// <summary>
    /// Compared against the lowercased text after the last dot, so entries must stay lowercase.
    /// </summary>
    private static readonly string[] AllowedFileExtensions =
    [
        "pdf", "html", "htm", "txt",
    ];

    /// <summary>
    /// Contains '/', '\\' and ':', so any target with a relative path, a parent reference or a
    /// drive prefix fails; a file target must be a bare name.
    /// </summary>
    private static readonly char[] InvalidFileNameChars = ['<', '>', ':', '"', '/', '\\', '|', '?', '*'];

    /// <summary>指定したコンテンツを解析し、リンク化された <see cref="HelpContentSegment"/> 列を返す。</summary>
    /// <param name="content">ヘルプの本文。</param>
    /// <param name="helpDirectory">ファイルリンク解決用のディレクトリ。未設定なら null/empty。</param>
    public static IReadOnlyList<HelpContentSegment> Parse(string? content, string? helpDirectory)
    {
        // Null or empty content yields an empty list rather than one empty plain segment.
        if (string.IsNullOrEmpty(content))
        {
            return [];
        }

        var source = content;
        var segments = new List<HelpContentSegment>();
        // Plain text, including rejected spans, accumulates here and is flushed only before a link
        // or at the end, so two PlainText segments never sit next to each other.
        var plain = new StringBuilder();
        var cursor = 0;

        foreach (var candidate in ScanCandidates(source))
        {
            // Copies the text between the previous span and this one; candidates arrive in
            // ascending, non-overlapping order, so the count is never negative.
            plain.Append(source, cursor, candidate.Start - cursor);
            cursor = candidate.Start + candidate.Length;

            // Example: "See [Guide](guide.pdf) now" with directory "docs" gives PlainText "See ",
            // Link("Guide", File, "docs\guide.pdf"), PlainText " now".
            if (TryResolve(candidate.Target, helpDirectory, out var kind, out var resolved))
            {
                if (plain.Length > 0)
                {
                    segments.Add(HelpContentSegment.PlainText(plain.ToString()));
                    plain.Clear();
                }

                // The label is used exactly as written; only the target is trimmed.
                segments.Add(HelpContentSegment.Link(candidate.Label, kind, resolved));
            }
            else
            {
                // リンク化できないので元の [ラベル](遷移先) をそのまま素朴なテキスト扱いにする。
                plain.Append(source, candidate.Start, candidate.Length);
            }
        }

        // Appends whatever follows the last candidate, or the whole text when there were none.
        plain.Append(source, cursor, source.Length - cursor);
        if (plain.Length > 0)
        {
            segments.Add(HelpContentSegment.PlainText(plain.ToString()));
        }

        return segments;
    }

    /// <summary>リンク候補数と、リンク化に成功した件数を返す (デバッグパネル等の見える化用)。</summary>
    public static HelpContentLinkSummary Summarize(string? content)
    {
        if (string.IsNullOrEmpty(content))
        {
            return new HelpContentLinkSummary(0, 0);
        }

        var total = 0;
        var allowed = 0;
        foreach (var candidate in ScanCandidates(content))
        {
            total++;
            // Uses TryClassify rather than TryResolve, so a valid file name counts as allowed here
            // even though Parse renders it as plain text when no help directory is set.
            if (TryClassify(candidate.Target, out _, out _))
            {
                allowed++;
            }
        }

        return new HelpContentLinkSummary(total, allowed);
    }

    /// <summary>
    /// Start and Length cover the whole span, from `[` through `)`, so Parse can copy it verbatim
    /// when the span is rejected.
    /// </summary>
    private readonly struct LinkCandidate
    {
        public LinkCandidate(int start, int length, string label, string target)
        {
            Start = start;
            Length = length;
            Label = label;
            Target = target;
        }

        public int Start { get; }
        public int Length { get; }
        public string Label { get; }
        public string Target { get; }
    }

    /// <summary>
    /// コンテンツから <c>[ラベル](遷移先)</c> のパターンを探索する。
    /// 外側の <c>[</c> から先に <c>]</c> が現れ、その直後に <c>(遷移先)</c> が続くものだけを採る。
    /// ラベルに <c>[</c> / 改行 が含まれるペアや、遷移先に <c>(</c> / 改行 を含むペアは候補としない。
    /// </summary>
    private static IEnumerable<LinkCandidate> ScanCandidates(string content)
    {
        var cursor = 0;
        while (cursor < content.Length)
        {
            var open = content.IndexOf('[', cursor);
            if (open < 0)
            {
                yield break;
            }

            // After a match, scanning resumes just past the `)`. After a failure, it resumes one
            // character past the `[`, so an inner `[` still gets tried: "[a[b](x.pdf)" yields only
            // "[b](x.pdf)", and "[a" stays plain text.
            if (TryMatchAt(content, open, out var candidate))
            {
                yield return candidate;
                cursor = candidate.Start + candidate.Length;
                continue;
            }

            cursor = open + 1;
        }
    }

    private static bool TryMatchAt(string content, int open, out LinkCandidate candidate)
    {
        candidate = default;

        int closeBracket = -1;
        // The label ends at the first ']'. A line break or another '[' before that ']' rejects
        // this opening bracket.
        for (var i = open + 1; i < content.Length; i++)
        {
            var ch = content[i];
            if (ch is '\n' or '\r')
            {
                return false;
            }

            if (ch == '[')
            {
                return false;
            }

            if (ch == ']')
            {
                closeBracket = i;
                break;
            }
        }

        if (closeBracket < 0)
        {
            return false;
        }

        // Rejects "[]" (an empty label).
        if (closeBracket == open + 1)
        {
            return false; // 空ラベルは拒否
        }

        var parenOpen = closeBracket + 1;
        // The '(' must follow ']' immediately, so "[a] (x.pdf)" is not a candidate.
        if (parenOpen >= content.Length || content[parenOpen] != '(')
        {
            return false;
        }

        int parenClose = -1;
        // The target ends at the first ')'. A line break or a '(' before it rejects the span, so
        // targets cannot contain parentheses.
        for (var i = parenOpen + 1; i < content.Length; i++)
        {
            var ch = content[i];
            if (ch is '\n' or '\r')
            {
                return false;
            }

            if (ch == '(')
            {
                return false; // ネストした括弧を含む遷移先は拒否
            }

            if (ch == ')')
            {
                parenClose = i;
                break;
            }
        }

        if (parenClose < 0)
        {
            return false;
        }

        if (parenClose == parenOpen + 1)
        {
            return false; // 空の遷移先は拒否
        }

        var label = content.Substring(open + 1, closeBracket - open - 1);
        var target = content.Substring(parenOpen + 1, parenClose - parenOpen - 1);

        // Example: "[a](b.txt)" at index 0 has closeBracket 2, parenOpen 3 and parenClose 9,
        // giving Length 10, label "a" and target "b.txt".
        candidate = new LinkCandidate(open, parenClose - open + 1, label, target);
        return true;
    }

    /// <summary>遷移先の文字列がリンク化対象として妥当かを判定する (URL or ホワイトリスト登録のファイル名)。</summary>
    private static bool TryClassify(string target, out HelpLinkKind kind, out string value)
    {
        kind = default;
        value = string.Empty;

        // Surrounding spaces in the target are ignored, so "( guide.pdf )" resolves like
        // "(guide.pdf)". A target that is all whitespace is rejected.
        var trimmed = target.Trim();
        if (trimmed.Length == 0)
        {
            return false;
        }

        if (trimmed.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
            trimmed.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            if (!Uri.TryCreate(trimmed, UriKind.Absolute, out var url))
            {
                return false;
            }

            if (url.Scheme != Uri.UriSchemeHttp && url.Scheme != Uri.UriSchemeHttps)
            {
                return false;
            }

            kind = HelpLinkKind.Url;
            value = trimmed;
            return true;
        }

        // ローカルファイル。バックスラッシュ・スラッシュ (パストラバーサル) を含む場合は拒否する。
        if (trimmed.IndexOfAny(InvalidFileNameChars) >= 0)
        {
            return false;
        }

        if (trimmed.Any(char.IsControl))
        {
            return false;
        }

        var dotIndex = trimmed.LastIndexOf('.');
        // Uses the last dot. "a.tar.pdf" gives "pdf"; ".pdf", a name with no dot and "name." are
        // rejected.
        if (dotIndex <= 0 || dotIndex == trimmed.Length - 1)
        {
            return false;
        }

        // Lowercasing makes the check case-insensitive, so "Report.PDF" is accepted.
        var extension = trimmed[(dotIndex + 1)..].ToLowerInvariant();
        if (Array.IndexOf(AllowedFileExtensions, extension) < 0)
        {
            return false;
        }

        kind = HelpLinkKind.File;
        value = trimmed;
        return true;
    }

    private static bool TryResolve(string target, string? helpDirectory, out HelpLinkKind kind, out string resolved)
    {
        resolved = string.Empty;
        if (!TryClassify(target, out kind, out var classified))
        {
            return false;
        }

        if (kind == HelpLinkKind.Url)
        {
            resolved = classified;
            return true;
        }

        // Without a directory, file links are rejected, but URL links still resolve.
        if (string.IsNullOrWhiteSpace(helpDirectory))
        {
            return false;
        }

        var directory = helpDirectory!;
        // Adds a backslash only when the directory lacks a trailing separator: "docs" gives
        // "docs\guide.pdf", while "docs/" gives "docs/guide.pdf".
        var separator = directory.EndsWith('\\') || directory.EndsWith('/') ? string.Empty : "\\";
        resolved = $"{directory}{separator}{classified}";
        return true;
    }
}

/// <summary>リンク解析結果の概要 (デバッグパネル等の見える化用)。</summary>
public sealed class HelpContentLinkSummary
{
    /// <summary>
    /// Internal constructor, so summaries come from Summarize; Rejected is derived from these two
    /// counts.
    /// </summary>
    internal HelpContentLinkSummary(int total, int allowed)
    {
        Total = total;
        Allowed = allowed;
    }

    /// <summary>リンク候補総数。</summary>
    public int Total { get; }

    /// <summary>拡張子ホワイトリスト/スキームで検証済みのリンク件数。</summary>
    public int Allowed { get; }

    /// <summary><see cref="Total"/> のうち素朴なテキスト扱い (リンク化拒否) の件数。</summary>
    public int Rejected => Total - Allowed;
}
