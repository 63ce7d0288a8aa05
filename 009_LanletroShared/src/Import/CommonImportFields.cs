/*
 * Builds the shared prefecture-code field definition, a kubun field whose options are fetched from
 * the relative API path below; each call returns a new instance with the given id, label, aliases
 * and binding requirement.
 */
using System.Collections.Generic;
using Lanletro.Shared.Models.Import;

namespace Lanletro.Shared.Import;

/// <summary>
/// 複数のインポート画面で共通に使うマスタ項目定義。
/// </summary>
public static class CommonImportFields
{
    public const string PrefectureKubunApiUrl = "api/system-db/prefecture-masters/kubun-options";

    /// <summary>
    /// Default label when none is passed, and the first key column matching tries.
    /// </summary>
    public const string PrefectureDisplay = "都道府県";

    /// <summary>都道府県コード。区分の候補は API から取得する。</summary>
    public static ImportMasterField PrefectureCode(
        string id = "都道府県コード",
        string label = null,
        IReadOnlyList<string> aliases = null,
        ImportBindingRequirement bindingRequirement = ImportBindingRequirement.Optional) =>
        new()
        {
            Id = id,
            Label = label ?? PrefectureDisplay,
            Aliases = aliases ?? [],
            BindingRequirement = bindingRequirement,
            IsKubun = true,
            KubunSource = KubunSource.ApiEndpoint,
            KubunApiUrl = PrefectureKubunApiUrl
        };
}
