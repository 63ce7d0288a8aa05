using System;

namespace Lanletro.Domain.Home.Features.Memo
{
    /// <summary>
    /// メモの登録・更新・削除後に購読者へ通知する
    /// </summary>
    public class MemoChangeNotifier : IMemoChangeNotifier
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
