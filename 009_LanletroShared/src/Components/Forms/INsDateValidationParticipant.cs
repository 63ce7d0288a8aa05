using Microsoft.AspNetCore.Components.Forms;

using MudBlazor;

namespace Lanletro.Shared.Components.Forms;

/// <summary>
/// フォームが日付など複合部品から検証結果を集める内部契約。
/// 公開 API にはしない。
/// </summary>
internal interface INsDateValidationParticipant
{
    /// <summary><paramref name="includeRequired"/> が true のとき必須検証を含めて検証する。</summary>
    bool ValidateForSubmit(bool includeRequired);

    /// <summary>入力欄へフォーカスを移す。</summary>
    ValueTask FocusAsync();
}
