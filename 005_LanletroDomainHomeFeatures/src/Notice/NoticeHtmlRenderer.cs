/*
 * Builds one standalone HTML page for a notice, showing its title, release date and body.
 */
using System.Net;
using Lanletro.Shared.Models;

namespace Lanletro.Domain.Home.Features.Notice;

/// <summary>お知らせ 1 件を、ブラウザで開く単独の HTML ページにする（本文はサーバーが持つ HTML のまま）。</summary>
public class NoticeHtmlRenderer
{
    public string Render(NoticeItem item)
    {
        var title = WebUtility.HtmlEncode(item.Title ?? "");
        // Because the raw string uses a single $, the literal CSS braces are written as
        // interpolated "{" and "}" strings.
        return $"""
            <!DOCTYPE html>
            <html lang="ja">
            <head><meta charset="utf-8" /><title>{title}</title>
            <style>body {"{"} font-family: "Meiryo", sans-serif; margin: 2rem; color: #333; {"}"} .date {"{"} color: #777; {"}"}</style></head>
            <body>
            <h1>{title}</h1>
            <p class="date">{item.ReleaseDate:yyyy/MM/dd}</p>
            {item.Body}
            </body>
            </html>
            """;
    }
}
