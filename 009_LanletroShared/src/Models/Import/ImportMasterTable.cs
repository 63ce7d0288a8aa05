namespace Lanletro.Shared.Models.Import;

/// <summary>
/// マスタインポート共通ウィザードで扱うマスタテーブルの定義。
/// 呼び出し元(各機能画面)が静的メタデータとして宣言する情報のみを保持する。
/// </summary>
/// <param name="TableName">テーブル表示名(例: "科目")。</param>
/// <param name="MasterKey">マスタ識別キー(例: "subject")。<see cref="ImportWizardResult.Choices"/> のキーとなる。</param>
/// <param name="Fields">テーブルが持つ項目定義。</param>
public record ImportMasterTable(string TableName, string MasterKey, List<ImportMasterField> Fields)
{
    /// <summary>
    /// プレビュー表でこのテーブルの項目列の直後に注入する仮想列定義。既定は空。
    /// </summary>
    public IReadOnlyList<ImportPreviewColumn> PreviewColumns { get; init; } =
        Array.Empty<ImportPreviewColumn>();
}
