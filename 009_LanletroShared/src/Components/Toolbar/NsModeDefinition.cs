using Lanletro.Shared.Enums;

namespace Lanletro.Shared.Components.Toolbar;

/// <summary>
/// マスター画面ツールバーのモード切替に与える定義。
/// モードの値と日本語ラベル・アイコンをまとめた不変レコード。
/// 利用側は業務の型を <typeparamref name="TMode"/> に指定する。
/// </summary>
/// <typeparam name="TMode">モードを表す型（enum 想定）。</typeparam>
/// <param name="Value">モードの値。ボタン押下時にそのまま渡す。</param>
/// <param name="Text">ツールバーに表示する日本語ラベル。</param>
/// <param name="IconKey">表示アイコン。</param>
public sealed record NsModeDefinition<TMode>(TMode Value, string Text, IconKey IconKey);
