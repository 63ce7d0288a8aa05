using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Services;

namespace Lanletro.Domain.Home.Features.Memo.Components
{
    /// <summary>
    /// メモ繰り返し設定カスタムダイアログ。
    /// 
    /// 本クラスはフォーム UI のみを担当し、入力内容を <see cref="MemoCustomRepeatSetting"/>（メモ用モデル）に直接書き戻す。
    /// 入力には NsDropDown / NsDate / NsNumber 等の Ns Input コンポーネントを使用する。
    /// 
    /// モデルの詳細は <see cref="MemoCustomRepeatSetting"/> を参照してください。
    /// </summary>
    public partial class MemoCustomRepeatSettingDialog : ComponentBase
    {
        /// <summary>
        /// 初期値の設定。親ダイアログから渡されるメモ繰り返し設定モデル。
        /// </summary>
        /// <seealso cref="MemoCustomRepeatSetting"/>
        [Parameter]
        public MemoCustomRepeatSetting Setting { get; set; }

        /// <summary>終了日ガード（バリデーション判定用）。</summary>
        [Parameter]
        public DateGuard Guard { get; set; }

        /// <summary>繰り返し設定の基準日（終了日の初期値等に使用）。</summary>
        [Parameter]
        public DateTime BaseDate { get; set; } = DateTime.Today;

        // ---- フィールド ----

        /// <summary>繰り返し間隔の下限。</summary>
        private const int IntervalMin = 1;

        /// <summary>繰り返し間隔の上限。</summary>
        private const int IntervalMax = 99;

        /// <summary>繰り返しの間隔（デフォルト 1）。例: 間隔 2 の「日ごと」= 2 日おき。</summary>
        private int _interval = 1;

        /// <summary>
        /// 終了条件の種別。"none"（終了日なし）、"date"（終了日指定）の2値のみ。
        /// </summary>
        /// <seealso cref="MemoRepeatVisibility.HasEndDate(MemoRepeatVisibilitySource)"/>
        private string _endType = "none";

        /// <summary>終了日。</summary>
        private DateTime? _endDate = DateTime.Today;

        /// <summary>曜日選択（日曜=index 0 ～ 土曜=index 6）。</summary>
        private readonly bool[] _selectedDays = new bool[7];

        /// <summary>選択中の繰り返し単位。</summary>
        private (RepeatFrequency Value, string Label) _selectedFrequency;

        /// <summary>選択中の月の繰り返し方法。</summary>
        private (string Key, string Label) _selectedMonthlyOption;

        /// <summary>
        /// 月の繰り返し方法の選択肢（ドロップダウン初期化時に設定）。
        /// <see cref="MonthlyDialogOptionFactory.Create"/> で生成される配列。
        /// 初期化前は <see cref="System.Array.Empty{T}"/>。
        /// </summary>
        private (string Key, string Label)[] _monthlyOptions = Array.Empty<(string, string)>();

        // ---- 固定データ ----

        /// <summary>
        /// 繰り返し単位の選択肢。
        /// </summary>
        /// <remarks>
        /// この配列の順序が UI 表示順となる。
        /// </remarks>
        private static readonly (RepeatFrequency Value, string Label)[] _frequencyOptions =
        {
            (RepeatFrequency.Daily, "日ごと"),
            (RepeatFrequency.Weekly, "週間ごと"),
            (RepeatFrequency.Monthly, "か月ごと"),
            (RepeatFrequency.Yearly, "年ごと")
        };

        /// <summary>
        /// 曜日の表示順（日曜→土曜）と曜日インデックス（0=日曜 ～ 6=土曜）の対応表。
        /// UI 描画とフォーム入力の両方で同一順序に統一するために使用。
        /// </summary>
        private static readonly (string Label, int Index)[] WeekdayDisplayOrder =
        {
            ("日", 0), ("月", 1), ("火", 2), ("水", 3), ("木", 4), ("金", 5), ("土", 6)
        };

        // ---- 前後確認用のバリデーション状態 ----

        /// <summary>
        /// 確認ボタン押下時の前後不整合チェック用ガード。
        /// 本コンポーネントが初期化時に <see cref="DateGuard.Check"/> へコールバックを設定し、
        /// <see cref="NsDateValidationScope"/> の <see cref="NsDateValidationScope.HasIncompleteAsync"/>
        /// を呼び出す。
        /// </summary>
        public sealed class DateGuard
        {
            /// <summary>終了日の不整合状態を問い合わせるコールバック。</summary>
            public Func<Task<bool>> Check { get; set; }

            /// <summary>
            /// 確認ボタン押下時の前後整合性チェック。
            /// <see cref="Check"/> が未設定の場合は false（不整合なし）を返す。
            /// </summary>
            public Task<bool> HasIncompleteAsync() =>
                Check?.Invoke() ?? Task.FromResult(false);
        }

        private NsDateValidationScope _dateScope;

        // ---- UI 表示状態の算出 ----
        // 算出規約は MemoRepeatVisibility に集約。本コンポーネントは
        // 値ソースを組み、UI 描画ガードに使うだけ。

        private MemoRepeatVisibilitySource Vis =>
            new(_selectedFrequency.Value, _endType);

        /// <summary>曜日選択 UI（週ごと時のみ表示）。</summary>
        private bool IsWeekly => MemoRepeatVisibility.IsWeekly(Vis);

        /// <summary>月の繰り返し方法 UI（か月ごと時のみ表示）。</summary>
        private bool IsMonthly => MemoRepeatVisibility.IsMonthly(Vis);

        /// <summary>終了日の日付選択 UI（終了種別が終了日指定時のみ表示）。</summary>
        private bool HasEndDate => MemoRepeatVisibility.HasEndDate(Vis);

        /// <summary>
        /// DateGuard にチェック処理を設定し、Settingが存在すれば初期値を読み込む。
        /// 未指定の場合はデフォルト値（週間ごと・1回間隔）で初期化する。
        /// </summary>
        protected override void OnInitialized()
        {
            if (Guard != null)
            {
                // The callback reads _dateScope when it is invoked, not now. The scope is set
                // through @ref after the first render, so a check that runs before that returns
                // false.
                Guard.Check = () => _dateScope?.HasIncompleteAsync() ?? Task.FromResult(false);
            }

            var baseDate = BaseDate;
            _monthlyOptions = MonthlyDialogOptionFactory.Create(baseDate);

            if (Setting != null)
            {
                _interval = Setting.Interval;
                _endType = Setting.EndType;
                // A missing end date starts at the base date, so switching the end type to "date"
                // shows a filled-in value instead of an empty picker.
                _endDate = Setting.EndDate ?? baseDate;
                // An unknown or unset frequency falls back to _frequencyOptions[1], which is
                // Weekly, matching the default used when no Setting is given.
                _selectedFrequency = _frequencyOptions.FirstOrDefault(f => f.Value == Setting.Frequency, _frequencyOptions[1]);

                // When no monthly option key matches, the first monthly option is used; this
                // indexes _monthlyOptions[0], so the factory must return at least one option.
                _selectedMonthlyOption = _monthlyOptions.FirstOrDefault(o => o.Key == Setting.MonthlyOptionKey, _monthlyOptions[0]);

                // Stored weekdays are copied only when there are exactly seven entries; any other
                // length is ignored, so the base-date weekday default below takes over.
                if (Setting.SelectedDays.Length == 7)
                {
                    Array.Copy(Setting.SelectedDays, _selectedDays, 7);
                }

                // At least one weekday must stay selected, so an all-false array, or one that was
                // ignored above, selects the weekday of the base date.
                if (!_selectedDays.Any(d => d))
                {
                    _selectedDays[(int)baseDate.DayOfWeek] = true;
                }
            }
            else
            {
                _selectedDays[(int)baseDate.DayOfWeek] = true;
                _selectedFrequency = _frequencyOptions[1];
                _selectedMonthlyOption = _monthlyOptions[0];
            }

            // The initial state is written back straight away, so the parent's Setting holds the
            // defaults and fallbacks even if the user changes nothing.
            UpdateSetting();
        }

        /// <summary>
        /// 繰り返し間隔の変更イベント。
        /// </summary>
        /// <returns>なし</returns>
        /// <remarks>
        /// 処理順:
        /// 1. null は 1、1〜99 に Clamp し、整数に切り捨てて `_interval` に格納。
        /// 2. <see cref="UpdateSetting"/> で関連フィールドを write-back。
        /// </remarks>
        private void OnIntervalChanged(decimal? value)
        {
            // The lower bound is the literal 1m instead of IntervalMin, so both must be changed
            // together. The cast to int drops the fraction: 2.7 becomes 2, 150 clamps to 99, and
            // null becomes 1.
            _interval = (int)Math.Clamp(
                value ?? 1m,
                1m,
                IntervalMax);
            UpdateSetting();
        }

        /// <summary>
        /// ローカル状態（繰り返し単位・間隔・終了条件・曜日選択等）を
        /// 親へ渡した <see cref="MemoCustomRepeatSetting"/> インスタンスに書き戻す。
        /// </summary>
        /// <returns>なし</returns>
        /// <remarks>
        /// 処理順:
        /// 1. Setting が null なら即 return。
        /// 2. 各フィールドを代入。SelectedDays は既存配列へ要素をコピーする。
        /// 3. <see cref="MemoRepeatVisibilityNormalizer.NormalizeForWriteBack(MemoCustomRepeatSetting)"/>
        ///    で描画規約に沿って書き戻し時点のフィールドを正規化する。
        /// 
        /// このメソッドは大半のユーザー操作（単位・間隔・曜日・終了条件・月選択・終了日・初期化）
        /// のハンドラから呼ばれる。
        /// </remarks>
        private void UpdateSetting()
        {
            if (Setting == null)
            {
                return;
            }

            Setting.Frequency = _selectedFrequency.Value;
            Setting.Interval = _interval;
            Setting.MonthlyOptionKey = _selectedMonthlyOption.Key;
            Setting.MonthlyOptionLabel = _selectedMonthlyOption.Label;
            Setting.EndType = _endType;
            Setting.EndDate = _endDate;
            // Elements are copied into the existing Setting.SelectedDays array, which must have at
            // least seven entries. The array is never replaced, so anything that holds that array
            // sees the update.
            Array.Copy(_selectedDays, Setting.SelectedDays, 7);

            // 単位・終了条件の現在値に沿って、描画されないフィールドを
            // 書き戻し時点の値に強制する
            MemoRepeatVisibilityNormalizer.NormalizeForWriteBack(Setting);
        }

        /// <summary>
        /// 曜日ボタンの ON/OFF をトグル。
        /// 現在押されている曜日（true）の場合は一旦解除して、他に true が 1 つ以上残っているかを確認する。
        /// 他に true が 1 つも残らない場合は解除を取消す（曜日必須の不変条件を保つ）。
        /// 変更した場合は即時に UpdateSetting で反映する。
        /// </summary>
        /// <returns>なし</returns>
        private void ToggleDay(int index)
        {
            var newValue = !_selectedDays[index];

            if (!newValue)
            {
                // Clearing the last selected weekday is rejected, so at least one day always stays
                // true once initialization has ensured one.
                var otherTrue = _selectedDays.Where((v, i) => i != index).Any(v => v);
                if (!otherTrue)
                {
                    // A rejected toggle returns before UpdateSetting, so Setting is not written
                    // back.
                    return;
                }
            }

            _selectedDays[index] = newValue;
            UpdateSetting();
        }
    }
}
