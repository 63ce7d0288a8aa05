/*
 * Contract for a settable on/off flag with a change event.
 */
namespace Lanletro.Shared.Help;

/// <summary>
/// ヘルプ編集モード。切り替えるとヘルプアイコンが再描画される。
/// </summary>
public interface IHelpAuthoringMode
{
    bool IsEnabled { get; set; }

    event Action? Changed;
}
