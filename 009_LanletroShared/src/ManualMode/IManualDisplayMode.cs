/*
 * Switches that hide or disable individual screen elements while manual screenshots are taken.
 * Callers both read and set each flag, and listen on Changed to redraw.
 */
using System;

namespace Lanletro.Shared.ManualMode
{
    /// <summary>
    /// マニュアル撮影用の要素ごとの表示／非表示モード。
    /// </summary>
    public interface IManualDisplayMode
    {
        bool HideNoticeBadge { get; set; }

        bool HideFavoriteWidget { get; set; }

        bool HideNoticeItems { get; set; }

        bool HideMemoItems { get; set; }

        bool DisableOfficePermission { get; set; }

        bool HideUnregisteredHelpIcons { get; set; }

        /// <summary>いずれかの切替が変わるたびに発火。</summary>
        event Action Changed;
    }
}
