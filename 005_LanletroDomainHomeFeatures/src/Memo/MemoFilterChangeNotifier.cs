using System;

namespace Lanletro.Domain.Home.Features.Memo
{
    /// <summary>
    /// メモフィルタ（表示・色）の変更を購読者へ通知する
    /// </summary>
    public class MemoFilterChangeNotifier : IMemoFilterChangeNotifier
    {
        /// <summary>
        /// 変更通知
        /// </summary>
        public event Action? OnChanged;

        /// <summary>
        /// 購読者へ変更を通知
        /// </summary>
        public void NotifyChanged() => OnChanged?.Invoke();
    }
}
