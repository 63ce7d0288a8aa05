using System.Collections.Concurrent;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Favorites;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Menu.Wpf.Favorites;

/// <summary>
/// お気に入りの保存先(<see cref="IFavoriteRepository"/>)の登録。
/// お気に入りサービス本体(IFavoritesService)は共有サービス(AddSharedServices)が登録する。
/// </summary>
public static class FavoritesServiceCollectionExtensions
{
    /// <summary>顧客DB API(ApiEndpoints:CustomerDbApi)に保存する <see cref="FavoriteApiClient"/> を登録する。</summary>
    public static IServiceCollection AddFavorites(this IServiceCollection services, IConfiguration configuration)
    {
        // A missing setting throws during registration, so start-up fails early instead of on the
        // first favorites call.
        var baseUrl = configuration["ApiEndpoints:CustomerDbApi"]
            ?? throw new InvalidOperationException("ApiEndpoints:CustomerDbApi が未設定です");
        // Transient because the HTTP client factory creates a new handler for each pipeline it
        // builds.
        services.AddTransient<CustomerDbBearerAuthHandler>();
        services.AddHttpClient<IFavoriteRepository, FavoriteApiClient>(client =>
            {
                client.BaseAddress = new Uri(baseUrl);
            })
            .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
        return services;
    }

    /// <summary>E2E 用: プロセス内のメモリに保存する保存先を登録する。</summary>
    public static IServiceCollection AddFavoritesE2E(this IServiceCollection services)
    {
        // Singleton, so favorites last for the whole process but are lost when it exits.
        services.AddSingleton<IFavoriteRepository, InMemoryFavoriteRepository>();
        return services;
    }

    /// <summary>利用者ごとのお気に入り(メニュー ID の並び)をメモリに保持する保存先。</summary>
    private sealed class InMemoryFavoriteRepository : IFavoriteRepository
    {
        private readonly ConcurrentDictionary<UserId, string[]> _store = new();

        public Task<FavoriteList> FindByUserIdAsync(UserId userId)
        {
            var list = new FavoriteList();
            // A user with nothing saved gets an empty list.
            foreach (var menuId in _store.GetValueOrDefault(userId, []))
            {
                list.Add(menuId);
            }
            return Task.FromResult(list);
        }

        public Task<bool> SaveAsync(UserId userId, FavoriteList list)
        {
            // A copy of the ids is kept, so later changes to the caller's list are not saved.
            _store[userId] = list.Items.Select(x => x.MenuId).ToArray();
            // Saving to memory cannot fail, so this always reports success.
            return Task.FromResult(true);
        }
    }
}
