using Lanletro.Shared.Models;

namespace Lanletro.Shared.OfficeSelect;

/// <summary>
/// NextGen 事業所選択サブ画面を起動する公開 API。
/// 呼び出し元コンポーネントは <c>INextGenOfficeSelectService</c> に依存する。
/// </summary>
public interface INextGenOfficeSelectService
{
    /// <summary>
    /// 事業所選択サブ画面を起動し、ユーザー操作結果を待機する。
    /// </summary>
    /// <returns>
    /// 選択された場合は選択した <see cref="GallenoDto"/>、選択されなかった場合は null。
    /// </returns>
    Task<GallenoDto?> SelectAsync();
}
