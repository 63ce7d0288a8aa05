using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using Lanletro.Shared.Enums;

namespace Lanletro.Shared.Abstractions;

/// <summary>
/// オプション機能ドメイン用の DI 登録インターフェース。
/// <para>
/// 各機能実装プロジェクトは本インターフェースを実装したモジュールクラスを 1 つ提供する。
/// </para>
/// </summary>
public interface IDomainModule
{
    /// <summary>安定 ID。</summary>
    string DomainId { get; }

    /// <summary>表示名。</summary>
    string DisplayName { get; }

    /// <summary>アイコン識別子。</summary>
    IconKey IconKey { get; }

    /// <summary>ドメイン自身のベースルート。</summary>
    string BaseRoute { get; }

    /// <summary>
    /// DI 登録の実体。
    /// </summary>
    /// <param name="services">登録先のサービスコレクション。</param>
    /// <param name="config">
    /// 設定。
    /// </param>
    void RegisterServices(IServiceCollection services, IConfiguration config);

    /// <summary>
    /// 既定ページ ID。既定は空文字列。
    /// </summary>
    string DefaultPageKey => string.Empty;
}
