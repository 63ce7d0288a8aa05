using Lanletro.Shared.Models.Import;

namespace Lanletro.Shared.Import;

/// <summary>取込データの列を [ImportColumn] 付きの行型へ束縛する。</summary>
public interface IImportBindingMapper
{
    /// <summary>bind（項目 Id → 列 Id）に従って 1 行ずつ T を作る。</summary>
    IReadOnlyList<T> Map<T>(
        ImportFileData fileData,
        Dictionary<string, string> bind,
        Dictionary<string, Dictionary<string, string>>? choices = null,
        Dictionary<string, List<ImportLink>>? link = null,
        List<ImportError>? errors = null) where T : new();

    /// <summary>T の見出しとファイルの見出しを照合して束縛する。</summary>
    IReadOnlyList<T> MapFromFile<T>(
        ImportFileData fileData,
        Dictionary<string, Dictionary<string, string>>? choices = null,
        Dictionary<string, List<ImportLink>>? link = null,
        List<ImportError>? errors = null) where T : new();

    /// <summary>項目定義（表示名・Id・別名）とファイルの見出しを照合して束縛する。</summary>
    IReadOnlyList<T> MapFromFile<T>(
        ImportFileData fileData,
        IReadOnlyList<ImportMasterField> fields,
        Dictionary<string, Dictionary<string, string>>? choices = null,
        Dictionary<string, List<ImportLink>>? link = null,
        List<ImportError>? errors = null) where T : new();
}
