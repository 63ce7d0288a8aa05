using System;

namespace Lanletro.Shared.ManualMode
{
    /// <summary>
    /// 매뉴얼 셸의 개별 요소 표시/숨김 모드.
    /// </summary>
    public class ManualDisplayMode : IManualDisplayMode
    {
        /// <summary>
        /// All switches start false, so every element shows until set.
        /// </summary>
        bool _hideNoticeBadge;
        bool _hideFavoriteWidget;
        bool _hideNoticeItems;
        bool _hideMemoItems;
        bool _disableOfficePermission;
        bool _hideUnregisteredHelpIcons;

        /// <summary>공지 알림 배지 숨김</summary>
        public bool HideNoticeBadge { get => _hideNoticeBadge; set => Set(ref _hideNoticeBadge, value); }

        /// <summary>즐겨찾기 위젯 숨김</summary>
        public bool HideFavoriteWidget { get => _hideFavoriteWidget; set => Set(ref _hideFavoriteWidget, value); }

        /// <summary>공지사항 항목 숨김</summary>
        public bool HideNoticeItems { get => _hideNoticeItems; set => Set(ref _hideNoticeItems, value); }

        /// <summary>메모 항목 숨김</summary>
        public bool HideMemoItems { get => _hideMemoItems; set => Set(ref _hideMemoItems, value); }

        /// <summary>오피스 권한 비활성화</summary>
        public bool DisableOfficePermission { get => _disableOfficePermission; set => Set(ref _disableOfficePermission, value); }

        /// <summary>미등록 도움말 아이콘 숨김</summary>
        public bool HideUnregisteredHelpIcons { get => _hideUnregisteredHelpIcons; set => Set(ref _hideUnregisteredHelpIcons, value); }

        /// <summary>
        /// Fires once per switch that actually changes, so setting several switches raises it
        /// several times.
        /// </summary>
        public event Action Changed;

        void Set(ref bool field, bool value)
        {
            // Assigning the value it already holds returns here, so no Changed event fires and
            // listeners skip a needless refresh.
            if (field == value) return;
            field = value;
            // Raised after the field is stored, so handlers read the new value. With no
            // subscribers, nothing is called.
            Changed?.Invoke();
        }
    }
}
