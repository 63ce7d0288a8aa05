using System.ComponentModel;

namespace Lanletro.Shared.Settings;

/// <summary>
/// 日付の表示形式
/// </summary>
public enum DateFormat
{
    /// <summary>和暦</summary>
    [Description("ggg ee年MM月dd日")]
    Wareki = 0,

    /// <summary>西暦</summary>
    [Description("yyyy年MM月dd日")]
    Seireki = 1,

    /// <summary>任意形式</summary>
    [Description("")]
    Custom = 2,
}
