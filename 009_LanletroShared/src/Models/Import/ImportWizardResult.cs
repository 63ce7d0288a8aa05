namespace Lanletro.Shared.Models.Import;

/// <summary>
/// インポートウィザードの終了時に通知する結果(確定取り込み/キャンセル共通)。
/// </summary>
/// <param name="Choices">
/// 項目ID → 採用した生列名のマップ。
/// キャンセル時は値変更前の状態(開いた時点)の内容。
/// </param>
/// <param name="Labels">
/// 項目ID → ユーザーが入力したラベルのマップ(次へ押下時に確定。ラベル欄を編集しても
/// 「次へ」を押さなければ反映されない)。キャンセル時は値変更前の状態。
/// </param>
public record ImportWizardResult(
    Dictionary<string, string> Choices,
    Dictionary<string, string> Labels);
