/*
 * A composite Blazor input that binds a code value to its parent, shows a display name resolved
 * from that code, and raises OnSearch from the button or Alt+F. When NameOfAsync is null, the name
 * is recomputed through NameOf every time it is read. Otherwise, code edits (OnCodeChanged) and
 * parent parameter updates (OnParametersSetAsync) both funnel into ResolveAsyncIfNeeded. That
 * method uses _lastResolveKey, _generation, _asyncName and _asyncCompleted to skip repeat lookups
 * and drop stale replies. The errors shown come from caller-supplied texts first, then from a
 * no-match check on the resolved name.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Lanletro.Shared.Components.Forms
{
    /// <summary>
    /// 汎用コードテーブルの入力＋名称表示を統合した NsComponent（左コード / 中央名称 / 右検索ボタン）。
    /// 検索ダイアログには依存せず、検索ボタン押下は <see cref="OnSearch"/> で親へ通知する。
    /// <para>
    /// 同期解決には <see cref="NameOf"/>、
    /// 非同期解決（<c>CodeTableNameService</c> 経由の DB 引き）には <see cref="NameOfAsync"/> を渡す。
    /// 入力コードからの名称解決は本コンポーネントが担う。<see cref="NameOfAsync"/> 指定時は <see cref="NameOf"/> より優先する。
    /// </para>
    /// </summary>
    public partial class NsCodeNamePickerBox : ComponentBase
    {
        /// <summary>入力値（コード）。bind-Value で親と双方向にする。</summary>
        [Parameter] public string? Value { get; set; }
        /// <summary>
        /// Receives the edited code from OnCodeChanged, with null already turned into an empty
        /// string.
        /// </summary>
        [Parameter] public EventCallback<string> ValueChanged { get; set; }

        /// <summary>
        /// コード → 名称を解決する同期関数（例: コードテーブルの名称辞書から引く）。
        /// 戻り値が null／空なら名称は表示しない。
        /// </summary>
        [Parameter] public Func<string, string> NameOf { get; set; } = _ => string.Empty;

        /// <summary>
        /// コード → 名称を解決する非同期関数（<see cref="NameOf"/> より優先）。
        /// DB 問い合わせなどで名称が非同期にしか解決できないケース（<c>CodeTableNameService</c> 経由）に使う。
        /// null なら <see cref="NameOf"/> にフォールバックする。
        /// </summary>
        [Parameter] public Func<string, Task<string>>? NameOfAsync { get; set; }

        /// <summary>
        /// 非同期の名称解決完了時（およびコードが解決条件を満たさなくなった時）に親へ通知する。
        /// <see cref="NameOfAsync"/> 指定時のみ発火する。
        /// </summary>
        [Parameter] public EventCallback<string> ResolvedNameChanged { get; set; }

        /// <summary>検索ボタン押下時（Alt+F 含む）に発火（コードテーブル検索ダイアログを開く等は親側で実装）。</summary>
        [Parameter] public EventCallback OnSearch { get; set; }

        /// <summary>検索ボタンの表示文字列。</summary>
        [Parameter] public string SearchText { get; set; } = "検索";

        /// <summary>コードの内側枠の幅（例: "100px"）。未指定なら既定幅。</summary>
        [Parameter] public string? CodeWidth { get; set; }
        /// <summary>
        /// コード入力欄の桁幅を桁数で指定する（入力欄の WidthDigits へ渡す）。
        /// </summary>
        [Parameter] public int? CodeWidthDigits { get; set; }

        /// <summary>コード入力欄の最大桁数。</summary>
        [Parameter] public int CodeMaxLength { get; set; } = 10;

        /// <summary>名称プレーンテキストの固定幅（例: "14em"）。指定時は <c>width</c>／<c>min-width</c> をこの値で固定する。</summary>
        [Parameter] public string? NameWidth { get; set; }
        /// <summary>名称プレーンテキスト枠の最小幅（<see cref="NameWidth"/> 未指定時）。</summary>
        [Parameter] public string NameMinWidth { get; set; } = "8rem";
        /// <summary>
        /// 名称プレーンテキスト枠の最大幅（<c>max-width</c>）。未指定なら上限なし。<see cref="NameWidth"/> 指定時はそちらを優先。
        /// </summary>
        [Parameter] public string? NameMaxWidth { get; set; }

        /// <summary>検索ボタンを無効化する。</summary>
        [Parameter] public bool SearchDisabled { get; set; } = false;

        /// <summary>コード入力欄へ渡す属性。</summary>
        [Parameter] public bool Disabled { get; set; } = false;
        [Parameter] public bool ReadOnly { get; set; } = false;
        [Parameter] public bool Required { get; set; } = false;
        /// <summary>
        /// Only non-empty entries count. If it is null or holds only empty strings, _displayErrors
        /// falls back to the no-match error.
        /// </summary>
        [Parameter] public IEnumerable<string>? CustomErrorTexts { get; set; }
        [Parameter] public bool CollapseErrors { get; set; } = false;

        /// <summary>コード入力欄を数字のみの入力にする。</summary>
        [Parameter] public bool DigitsOnly { get; set; } = true;

        /// <summary>複合部品全体の注記（コード＋名称の下に表示）。</summary>
        [Parameter] public string? Annotation { get; set; }

        /// <summary>複合部品全体のツールチップ（<see cref="CodeTooltip"/> 未指定時にコード欄へ当てる）。</summary>
        [Parameter] public string? Tooltip { get; set; }

        /// <summary>コード入力欄だけのツールチップ。null のとき <see cref="Tooltip"/> にフォールバック。</summary>
        [Parameter] public string? CodeTooltip { get; set; }

        /// <summary>名称欄にツールチップを付けるか（限られた幅で名称が切れている時に全文を確認するため）。</summary>
        [Parameter] public bool ShowNameTooltip { get; set; } = false;

        /// <summary>コードの寄せ（"left"／"right"／"center"）。</summary>
        [Parameter] public string CodeAlign { get; set; } = "left";

        /// <summary>
        /// The match is exact and case-sensitive. "left", "Right" or any other value gives null, so
        /// no alignment class is added.
        /// </summary>
        private string? CodeAlignClass => CodeAlign switch
        {
            "right" => "ns-cns-code-right",
            "center" => "ns-cns-code-center",
            _ => null,
        };

        /// <summary>コード欄ツールチップ（<see cref="CodeTooltip"/> 指定時はそれ、なければ <see cref="Tooltip"/>）。</summary>
        private string? EffectiveCodeTooltip
            => string.IsNullOrEmpty(CodeTooltip) ? Tooltip : CodeTooltip;

        // ==================== 名称解決 ====================
        // 入力コードから名称を解決して表示する責務は、自身が担う。
        // ① 同期関数 NameOf で直接引く、または ② 非同期 NameOfAsync（CodeTableNameService 経由の DB 問い合わせ）で解決する。

        /// <summary>名称解決用コード長（この桁数以上の入力で解決。null なら <see cref="CodeMaxLength"/>）。</summary>
        [Parameter] public int? ResolveLength { get; set; }

        /// <summary>名称が見つからないときのエラー文言。</summary>
        [Parameter] public string NoMatchErrorText { get; set; } = Lanletro.Shared.Messages.MsgText.NoMatch("コード");

        // NameOfAsync が指定されていれば非同期で解決する（未指定なら NameOf で同期解決）。
        private bool UseAsync => NameOfAsync != null;

        // 解決に必要な長さ（未指定時はコードの最大桁数を採用）。
        private int EffectiveResolveLength => ResolveLength ?? CodeMaxLength;

        // 入力コードが解決に必要な長さに達しているか（前後の空白は除いて数える）。
        private bool IsResolveReady => (Value?.Trim().Length ?? 0) >= EffectiveResolveLength;

        // 解決済みの名称（非同期中／未解決は空文字）
        private string ResolvedName
        {
            get
            {
                if (!UseAsync)
                {
                    // With CodeMaxLength 10 and ResolveLength null, " 12345 " trims to 5
                    // characters, which is below 10. The name stays empty and HasNoMatch stays
                    // false.
                    if (!IsResolveReady) return string.Empty;
                    // This runs on every read, and HasNoMatch reads ResolvedName again, so NameOf
                    // may be called several times per render. A null return is shown as no name.
                    return NameOf!(Value!.Trim()) ?? string.Empty;
                }
                return _asyncName;
            }
        }

        // 所定の桁数に達した値に名称が当たらないとき true（非同期は問い合わせ完了後のみ）
        private bool HasNoMatch
        {
            get
            {
                if (!UseAsync)
                    return IsResolveReady && string.IsNullOrEmpty(ResolvedName);
                // While a query is pending, _asyncCompleted is false, so a code that is still
                // being looked up is never flagged as unmatched.
                return IsResolveReady && _asyncCompleted && string.IsNullOrEmpty(_asyncName);
            }
        }

        // 外部（呼び出し側）から渡されたエラーが1件でもあるか（空文字は有効エラーと見なさない）
        private bool HasExternalError => CustomErrorTexts != null && CustomErrorTexts.Any(e => !string.IsNullOrEmpty(e));

        // 表示用は外部エラー優先、なければ名称不一致エラー
        // 外部エラーがなくなった瞬間に名称不一致へ戻す＝解消後に古いエラーが残らない
        private string[] _displayErrors => HasExternalError
            ? CustomErrorTexts!.Where(e => !string.IsNullOrEmpty(e)).ToArray()
            : HasNoMatch ? new[] { NoMatchErrorText } : Array.Empty<string>();

        // 名称プレーンテキスト枠の寸法:
        //  ・NameWidth 未指定（可変幅）: 最小 NameMinWidth、NameMaxWidth 指定時はそれを上限とする
        //  ・NameWidth 指定（固定）: width と min-width を固定値にする
        private string NameSegmentStyle => !string.IsNullOrEmpty(NameWidth)
            ? $"width:{NameWidth}; min-width:{NameWidth};"
            : "min-width:" + NameMinWidth + ";" + (string.IsNullOrEmpty(NameMaxWidth) ? "" : " max-width:" + NameMaxWidth + ";");

        /// <summary>
        /// This runs on every parameter set, including plain parent re-renders. The key comparison
        /// in ResolveAsyncIfNeeded keeps those from sending a new query.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // 親から値が変わったときの再解決
            if (UseAsync) await ResolveAsyncIfNeeded();
        }

        private async Task OnCodeChanged(string? raw)
        {
            var value = raw ?? string.Empty;
            // Value is updated locally before the callback, so the resolution below uses the new
            // code even if the parent does not bind it back.
            Value = value;
            await ValueChanged.InvokeAsync(value);
            if (UseAsync) await ResolveAsyncIfNeeded();
        }

        // Alt+F で検索を発火する
        private async Task OnPickerKeyDown(KeyboardEventArgs e)
        {
            if (Disabled || ReadOnly || SearchDisabled) return;
            // It matches either the physical key code or the typed character, so the shortcut
            // still works when the layout maps F differently. Holding Ctrl or Meta suppresses it.
            if (e.AltKey && !e.CtrlKey && !e.MetaKey && (e.Code == "KeyF" || e.Key is "f" or "F"))
                await OnSearch.InvokeAsync();
        }

        private async Task ResolveAsyncIfNeeded()
        {
            // Every value that is not yet long enough collapses to the same empty key. Typing "12"
            // and then "123" below the resolve length therefore clears the name only once.
            var key = IsResolveReady ? Value!.Trim() : string.Empty;
            if (key == _lastResolveKey) return;   // 解決条件（所定桁の入力済み値）が変わっていなければ再解決しない
            _lastResolveKey = key;

            if (string.IsNullOrEmpty(key))
            {
                // Bumping the generation here also invalidates any query still in flight, so its
                // late reply is ignored at the generation check.
                _generation++;
                _asyncName = string.Empty;
                _asyncCompleted = false;
                // The parent is told the name is empty, matching the "no longer resolvable" case
                // of ResolvedNameChanged.
                await ResolvedNameChanged.InvokeAsync(string.Empty);
                return;
            }

            // If key "A" takes generation 1 and key "B" then takes generation 2, the reply for "A"
            // returns with gen 1 ≠ 2 and is discarded.
            var gen = ++_generation;
            // Clearing the old name first keeps it from showing next to a new code while the
            // lookup runs.
            _asyncName = string.Empty;
            _asyncCompleted = false;   // 問い合わせ中は名称不一致エラーを出さない
            // Other edits or parameter updates can run during this await. They change _generation,
            // and that is what the next check detects.
            var name = await NameOfAsync!(key);
            if (gen != _generation) return;         // 入力が更に変わっていたら古い結果は捨てる
            // A null reply is stored as empty, which makes HasNoMatch true once _asyncCompleted is
            // set.
            _asyncName = name ?? string.Empty;
            _asyncCompleted = true;                // 問い合わせ完了（名称が空なら名称不一致エラーを出す）
            // The parent is notified only for the latest request, after the state is final.
            await ResolvedNameChanged.InvokeAsync(_asyncName);
            // Requests a render so the resolved name and any no-match error appear once the reply
            // has been applied.
            StateHasChanged();
        }

        // ==================== 非同期解決の状態 ====================
        private string _asyncName = string.Empty;   // 解決済みの名称（初期＝空、未解決は空欄）
        private int _generation = 0;            // 最新の解決要求を識別する世代番号（古い結果の破棄）
        /// <summary>
        /// Null at start, so the first call always differs, even for an empty key, and initializes
        /// the state.
        /// </summary>
        private string? _lastResolveKey = null;    // 最後に解決を依頼した値（無用な再問い合わせ防止）
        /// <summary>
        /// Reset to false for each new key, so the no-match error reflects only a completed lookup
        /// of the current key.
        /// </summary>
        private bool _asyncCompleted = false;   // この値に対する解決が完了したか
    }
}
