using System.Net;
using Microsoft.AspNetCore.Components;

namespace Lanletro.Shared.Messages;

/// <summary>
/// メッセージ本文の <c>MarkupString</c> 化を行う共通手段。</summary>
public static class MsgMarkup
{
    /// <summary>
    /// 本文テキストを安全に <see cref="MarkupString"/> 化する。
    /// 改行は <c>&lt;br&gt;</c> へ変換、各行は HTML エンコードする。
    /// </summary>
    /// <param name="text">整形済み本文。<c>null</c> は空文字列として扱う。</param>
    public static MarkupString FromText(string text)
    {
        // CRLF and lone CR both become LF, so "a\r\nb\rc" splits into three lines.
        var normalized = (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n');
        var lines = normalized.Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            // Each line is encoded before the br tags are joined in, so only the inserted br tags
            // act as markup.
            lines[i] = WebUtility.HtmlEncode(lines[i]);
        }

        return new MarkupString(string.Join("<br>", lines));
    }
}
