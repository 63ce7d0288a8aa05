namespace Lanletro.Shared.Models;

/// <summary>INsModalService.ShowRadioAsync の選択肢 1 つ。</summary>
public record NsModalRadioItem<T>(T Value, string Label);
