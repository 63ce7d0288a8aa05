/*
 * A Blazor page for email one-time-passcode verification. It requests a code for UserId when it
 * initializes, then lets the user type a 6-character code and submit it with the button or the
 * Enter key. A successful verification stops the cooldown, freezes rendering and reports true to
 * TwoFactorCoordinator. A failed one shows an error and re-enables the input. The resend link asks
 * for a new code, and after a successful request it starts a 60-second countdown that hides the
 * link until the countdown reaches zero. A shared _busy flag blocks overlapping server calls and
 * disables the controls, and the render tree is built by hand with an inline style block appended.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.ValueObjects;
using Lanletro.Shared.TwoFactor;
using System;
using Lanletro.Shared.Messages;
using System.Threading.Tasks;
using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;
using ElapsedEventHandler = System.Timers.ElapsedEventHandler;

namespace Lanletro.Menu.Wpf.TwoFactor.Components
{
    /// <summary>
    /// メール OTP 本人確認 Blazor サブウィンドウ(WebView2 版)
    ///
    /// 見た目の基準スケールを「ブラウザの既定文字サイズ 16px = 100%」と想定し、
    /// CSS の font-size は pt の物理換算値(例: 12pt=16px, 9pt=12px)を採用。
    ///
    /// OnInitializedAsync() でサーバーに OTP を送信する。
    /// </summary>
    public class TwoFactorWindowPage : ComponentBase, IDisposable
    {
        /// <summary>
        /// The user identity sent with both CreateOtpAsync and VerifyOtpAsync.
        /// </summary>
        [Parameter] public UserId UserId { get; set; } = UserId.FromRaw(string.Empty);

        [Inject] private IMailOtpClient Otp { get; set; } = default!;
        [Inject] private TwoFactorCoordinator Coordinator { get; set; } = default!;
        [Inject] private ISnackbarService SnkBar { get; set; } = default!;
        [Inject] private ILogger<TwoFactorWindowPage> Logger { get; set; } = default!;

        /// <summary>
        /// Current input; verification is allowed only when it is exactly 6 characters long.
        /// </summary>
        private string _code = string.Empty;
        /// <summary>
        /// True while a server call is in flight; the handlers return early and the input, link and
        /// button render disabled.
        /// </summary>
        private bool _busy;
        private bool _showError;
        /// <summary>
        /// Set after a successful verify so that ShouldRender returns false from then on.
        /// </summary>
        private bool _suppressRender;
        /// <summary>
        /// Seconds left before a resend is allowed; any value above zero hides the resend link and
        /// makes OnResend return.
        /// </summary>
        private int _cooldownSec;
        private Timer? _cooldownTimer;
        private const int ResendCooldownSec = 60;

        /// <summary>
        /// Emitted as raw markup after the content; the rem sizes assume a 16px root, e.g. 21.25rem
        /// × 16 = 340px.
        /// </summary>
        private const string PageStyle = """
            <style>
                html, body {
                    margin: 0;
                    padding: 0;
                    height: 100%;
                    font-family: "メイリオ", "Meiryo", sans-serif;
                    background: #ffffff;
                    overflow: hidden;
                }

                .uc-mail-otp {
                    box-sizing: border-box;
                    width: 21.25rem; /* 340px */
                    margin: 0 auto;
                    padding: 0.625rem; /* 10px */
                    background: #ffffff;
                    display: flex;
                    flex-direction: column;
                    gap: 0.5rem; /* 8px */
                }

                .uc-mail-otp-label {
                    font-size: 1rem; /* 12pt 相当 */
                    color: #000000;
                    line-height: 1.4;
                }

                .uc-mail-otp-input-wrap {
                    /* NsTextBox 自体の高さは MudTextField の Outlined ベース。
                       Width パラメータで 20rem (=320px) を渡しているので幅は外側で固定済み。 */
                    display: flex;
                    justify-content: flex-start;
                }

                .uc-mail-otp-messages {
                    display: flex;
                    flex-direction: column;
                    gap: 0.125rem; /* 2px */
                    min-height: 2.5rem; /* 40px */
                }

                .uc-mail-otp-error {
                    color: #ff0000;
                    font-size: 0.8125rem; /* 9.75pt 相当 */
                }

                .uc-mail-otp-resend-note {
                    color: #666666;
                    font-size: 0.8125rem;
                }

                .uc-mail-otp-resend {
                    font-family: "メイリオ", "Meiryo", sans-serif;
                    font-size: 0.8125rem;
                    color: #000000;
                    line-height: 1.4;
                }

                .uc-mail-otp-resend-label {
                    color: #000000;
                }

                .uc-mail-otp-btn-wrap {
                    display: flex;
                    justify-content: center;
                }
            </style>
            """;

        protected override async Task OnInitializedAsync()
        {
            // Blazor renders while this await is pending, so the first render shows the controls
            // disabled because _busy is true.
            await SendInitialAsync();
        }

        private async Task SendInitialAsync()
        {
            _busy = true;
            _showError = false;
            try
            {
                // The boolean result is discarded and an exception is only logged, so the page
                // shows nothing about the outcome of the initial send.
                await Otp.CreateOtpAsync(UserId);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "OTP 送信で例外");
            }
            finally
            {
                _busy = false;
            }
        }

        private async Task OnResend()
        {
            // Blocks the call while another request is running or while the cooldown is still
            // counting.
            if (_busy) return;
            if (_cooldownSec > 0) return;
            _busy = true;
            _showError = false;
            // Clears the typed code, because a new code is being requested.
            _code = string.Empty;
            bool ok = false;
            try
            {
                ok = await Otp.CreateOtpAsync(UserId);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "OTP 再送で例外");
            }
            // ok stays false when an exception was caught, so a false return and an exception both
            // show the failure snackbar and start no cooldown.
            if (ok)
            {
                SnkBar.Success("再送リクエスト成功", options: new NsSnackbarOptions { VisibleStateDuration = 2000 });
                StartCooldown();
            }
            else
            {
                SnkBar.Error("再送リクエスト失敗", options: new NsSnackbarOptions { VisibleStateDuration = 3000 });
            }
            _busy = false;
        }

        private async Task OnVerify()
        {
            // Applies the same condition that disables the button and gates the Enter key, so a
            // direct call can't bypass it.
            if (_code.Length != 6 || _busy) return;
            _busy = true;
            _showError = false;
            bool verifyResult = false;
            try
            {
                verifyResult = await Otp.VerifyOtpAsync(UserId, _code);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "OTP 検証で例外");
            }

            if (verifyResult)
            {
                // On success _busy is left true and rendering is suppressed before Complete, so
                // the page stays frozen in its disabled state.
                StopCooldown();
                _suppressRender = true;
                Coordinator.Complete(true);
            }
            else
            {
                // An exception falls here too, because verifyResult stays false.
                _showError = true;
                _busy = false;
                StateHasChanged();
            }
        }

        private void OnCodeChanged(string value)
        {
            // Null is normalized to empty so that the Length checks elsewhere never see null.
            _code = value ?? string.Empty;
        }

        private void OnInputKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter" && _code.Length == 6 && !_busy)
            {
                // Started without awaiting; OnVerify repeats the length and busy checks itself.
                _ = OnVerify();
            }
        }

        private void StartCooldown()
        {
            // Disposes any previous timer first so that only one timer ever decrements the
            // counter.
            StopCooldown();
            _cooldownSec = ResendCooldownSec;
            // Ticks every 1000 ms; starting from 60, the 60th tick brings the count to 0, stops
            // the timer and brings the resend link back.
            _cooldownTimer = new Timer(1000);
            _cooldownTimer.Elapsed += (_, _) =>
            {
                _cooldownSec--;
                if (_cooldownSec <= 0)
                {
                    _cooldownSec = 0;
                    StopCooldown();
                }
                // Elapsed is raised off the renderer's context, so the re-render is marshalled
                // through InvokeAsync.
                _ = InvokeAsync(StateHasChanged);
            };
            _cooldownTimer.Start();
        }

        private void StopCooldown()
        {
            if (_cooldownTimer != null)
            {
                _cooldownTimer.Stop();
                _cooldownTimer.Dispose();
                _cooldownTimer = null;
            }
        }

        /// <summary>
        /// Once _suppressRender is set, no render occurs, including any triggered by the
        /// coordinator's completion.
        /// </summary>
        protected override bool ShouldRender() => !_suppressRender;

        /// <summary>
        /// Sequence numbers are fixed literals and each conditional branch has its own range, so
        /// the renderer can diff them consistently.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "uc-mail-otp");

            // 案内文
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "uc-mail-otp-label");
            builder.AddMarkupContent(4, "ご登録のメールアドレスに送付しました<br>");
            builder.AddContent(5, UiText.PasscodePrompt(6));
            builder.CloseElement();

            // パスコード入力
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "uc-mail-otp-input-wrap");
            builder.OpenComponent<NsTextBox>(8);
            builder.AddComponentParameter(9, "Label", "");
            builder.AddComponentParameter(10, "Placeholder", UiText.PasscodePlaceholder(6));
            builder.AddComponentParameter(11, "Value", _code);
            builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, OnCodeChanged));
            builder.AddComponentParameter(13, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnInputKeyDown));
            // Limits input to the same 6 characters that OnVerify and the button require.
            builder.AddComponentParameter(14, "MaxLength", 6);
            builder.AddComponentParameter(15, "Disabled", _busy);
            builder.AddComponentParameter(16, "Width", "20rem");
            builder.CloseComponent();
            builder.CloseElement();

            // エラー / 再送
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "uc-mail-otp-messages");
            if (_showError)
            {
                builder.AddMarkupContent(19, "<div class=\"uc-mail-otp-error\">認証に失敗しました</div>");
            }
            // Exactly one of the two is shown: the countdown text while the cooldown runs, or the
            // resend link otherwise.
            if (_cooldownSec > 0)
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "uc-mail-otp-resend-note");
                builder.AddMarkupContent(22, "再送可能まで残り ");
                builder.AddContent(23, _cooldownSec);
                builder.AddMarkupContent(24, " 秒");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "uc-mail-otp-resend");
                builder.AddMarkupContent(27, "<span class=\"uc-mail-otp-resend-label\">メールの再送を希望する方は</span>");
                builder.OpenComponent<NsLink>(28);
                builder.AddComponentParameter(29, "Disabled", _busy);
                builder.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResend));
                // The link text is supplied as a ChildContent RenderFragment, which uses its own
                // sequence numbers.
                builder.AddAttribute(31, "ChildContent", (RenderFragment)(link => link.AddMarkupContent(32, "こちら")));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();

            // 決定ボタン
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "uc-mail-otp-btn-wrap");
            builder.OpenComponent<NsButton>(35);
            builder.AddComponentParameter(36, "Variant", Variant.Filled);
            builder.AddComponentParameter(37, "Color", Color.Primary);
            builder.AddComponentParameter(38, "ButtonType", ButtonType.Button);
            builder.AddComponentParameter(39, "Width", "5rem");
            builder.AddComponentParameter(40, "Height", "1.875rem");
            // The button stays disabled until exactly 6 characters are entered and no request is
            // running.
            builder.AddComponentParameter(41, "Disabled", _busy || _code.Length != 6);
            builder.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnVerify));
            builder.AddComponentParameter(43, "Text", "決定");
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            // The style block is written again on each render, after the root div has been closed.
            builder.AddMarkupContent(44, PageStyle);
        }

        public void Dispose()
        {
            // Stops and disposes the timer so that no tick calls InvokeAsync after the component
            // is removed.
            StopCooldown();
        }
    }
}
