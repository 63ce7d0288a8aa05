/*
 * Builds a new set of modal settings on each call: a fixed-width, 80vh dialog without a footer
 * that Escape can close.
 */
using Lanletro.Shared.Models;

namespace Lanletro.Domain.Home.Features.Notice;

/// <summary>お知らせ一覧（NoticeList）モーダルの表示設定。タイトル行と閉じるボタンは一覧側が持つ。</summary>
public static class NoticeListModalOptions
{
    public static NsModalOptions Create() => new()
    {
        Width = "60rem",
        Height = "80vh",
        ShowFooter = false,
        DialogFullCreated = true,
        CloseOnEscapeKey = true,
    };
}
