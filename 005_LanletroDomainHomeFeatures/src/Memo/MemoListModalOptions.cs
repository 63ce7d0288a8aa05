/*
 * Builds a new set of modal settings on each call: a near-full-screen dialog with no footer that
 * Escape can close.
 */
using Lanletro.Shared.Models;

namespace Lanletro.Domain.Home.Features.Memo;

/// <summary>メモ一覧（<see cref="MemoListPage"/>）モーダルの表示設定。タイトル行と閉じるボタンはページ側が持つ。</summary>
public static class MemoListModalOptions
{
    public static NsModalOptions Create() => new()
    {
        Width = "90vw",
        Height = "90vh",
        ShowFooter = false,
        DialogFullCreated = true,
        CloseOnEscapeKey = true,
    };
}
