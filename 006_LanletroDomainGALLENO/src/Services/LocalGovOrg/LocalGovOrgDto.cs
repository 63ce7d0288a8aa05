/*
 * Defines the list DTO returned by the service, the exception raised when a 団体コード already exists,
 * and the import row shape. The import columns are marked Required.
 */
using Lanletro.Shared.Import;

namespace Lanletro.Domain.GALLENO.Services.LocalGovOrg;

/// <summary>
/// 団体独自情報一覧表示用DTO。
/// </summary>
public class LocalGovOrgDto
{
    public string 団体コード { get; set; } = "";
    public string 徴収義務者番号 { get; set; } = "";
    public string 団体名 { get; set; } = "";

    /// <summary>
    /// Shallow copy, which is enough because every property is a string.
    /// </summary>
    public LocalGovOrgDto Clone() => (LocalGovOrgDto)MemberwiseClone();
}

/// <summary>
/// 団体独自情報コード重複時にスロー。
/// </summary>
public class LocalGovOrgCodeDuplicateException : Exception
{
    /// <summary>
    /// The message comes from the validation class, so both use the same text.
    /// </summary>
    public LocalGovOrgCodeDuplicateException() : base(LocalGovOrgValidation.CodeDuplicateMessage) { }
}

/// <summary>
/// 団体独自情報一括取込行 DTO。
/// </summary>
public class LocalGovOrgImportRowDto
{
    [ImportColumn("団体コード", Required = true)]
    public string? 団体コード { get; set; }

    [ImportColumn("徴収義務者番号", Required = true)]
    public string? 徴収義務者番号 { get; set; }
}
