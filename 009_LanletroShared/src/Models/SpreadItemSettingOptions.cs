namespace Lanletro.Shared.Models;

/// <summary>表示項目設定ダイアログの呼び出し側の指定。</summary>
public class SpreadItemSettingOptions
{
    /// <summary>false のとき表示／非表示の切り替えを禁止する。</summary>
    public bool AllowVisibilityToggle { get; set; } = true;
}
