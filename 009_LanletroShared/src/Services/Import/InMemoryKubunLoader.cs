/*
 * Supplies dropdown options for an import field. Fields whose source is an API endpoint get an
 * empty list, fields with a code key get options from the code master service, and all others get
 * an empty list.
 */
using Lanletro.Shared.Services.CodeMaster;
using Lanletro.Shared.Models.Import;

namespace Lanletro.Shared.Services.Import;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>
/// 取込項目の区分プルダウン選択肢取得の配線前スタブ。
/// - 共通区分(KubunCodeKey あり):CodeMasterService から取得
/// - API 呼出区分(ApiEndpoint):空の一覧を返す(コンポーネント側で解決)
/// - それ以外:空の一覧を返す
/// </summary>
public class InMemoryKubunLoader : IKubunLoader
{
    private readonly ICodeMasterService _codeMaster;

    public InMemoryKubunLoader(ICodeMasterService codeMaster) => _codeMaster = codeMaster;

    /// <inheritdoc />
    public async Task<IReadOnlyList<CodeMasterOptionDto>?> LoadAsync(ImportMasterField field)
    {
        // The endpoint check comes first, so it wins even when a code key is also set.
        if (field.KubunSource == KubunSource.ApiEndpoint)
            return Array.Empty<CodeMasterOptionDto>();
        return field.KubunCodeKey is not null
            ? await _codeMaster.GetOptionsAsync(field.KubunCodeKey)
            : Array.Empty<CodeMasterOptionDto>();
    }
}
