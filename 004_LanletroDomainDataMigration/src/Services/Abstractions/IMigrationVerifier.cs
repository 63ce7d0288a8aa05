using Lanletro.Domain.DataMigration.Services.Api.Dtos;

namespace Lanletro.Domain.DataMigration.Services.Abstractions;

/// <summary>
/// 移送後のデータを移送元と比較する事後検証。
/// </summary>
public interface IMigrationVerifier
{
    /// <summary>
    /// 全テーブルを比較する。
    /// </summary>
    /// <param name="progress">進捗の通知先（null 可）</param>
    /// <returns>テーブルごとの比較結果</returns>
    Task<IReadOnlyList<TableVerifyResult>> VerifyAllAsync(
        IProgress<MigrationVerifyProgress>? progress = null,
        CancellationToken ct = default);
}
