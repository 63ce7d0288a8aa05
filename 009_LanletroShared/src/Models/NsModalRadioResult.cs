using Lanletro.Shared.Enums.NsModal;

namespace Lanletro.Shared.Models;

/// <summary>ShowRadioAsync の結果。キャンセル時も SelectedValue には最後の選択が入る。</summary>
public record NsModalRadioResult<T>(NsModalResult Result, T? SelectedValue);
