using Microsoft.AspNetCore.Components;

namespace Lanletro.Shared.Models.Import;

/// <summary>
/// インポートウィザードの終了時アクション。
/// フッターの「アクション」プルダウンの選択肢に表示される。
/// </summary>
/// <param name="Label">メニューに表示するラベル。</param>
/// <param name="OnSelect">選択時に呼び出されるコールバック。</param>
public record ImportTargetOption(string Label, EventCallback OnSelect);
