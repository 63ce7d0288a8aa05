namespace Lanletro.Shared.Import;

/// <summary>取込項目の値検証。エラーが無ければ空の一覧を返す。</summary>
public interface IImportFieldRules
{
    /// <summary>
    /// Each string returned is one error message for the value.
    /// </summary>
    IReadOnlyList<string> Validate(string fieldId, string value);
}
