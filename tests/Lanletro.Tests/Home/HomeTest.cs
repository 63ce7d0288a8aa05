/*
 * Builds a bUnit context with the host's registrations for the HOME widgets and a signed-in user.
 * Create adds MudBlazor, logging and the shared services, and replaces the host's outside services
 * with recording Fake proxies or small in-memory classes. It then adds the WPF domain modules and
 * finally runs the caller's AddHome* registration. Once the provider exists, it sets the user info
 * and logged-in flag, loads that user's favourites and renders the popover provider. Recorder
 * casts a registered Fake back so a test can read its calls.
 */
using System.Reflection;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;
using Lanletro.Menu.Wpf.Hosting;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Enums.NsModal;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Favorites;
using Lanletro.Shared.Galleno;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Notices;
using Lanletro.Shared.Services.DomainMenu;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Abstractions;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Tests.Home;

/// <summary>
/// The HOME widgets as the host joins them: Shared services, one of the AddHome* registrations, a signed-in user,
/// and recording stand-ins for what the WPF host gives (dialogs answer OK, windows and launches are recorded).
/// </summary>
internal static class HomeTest
{
    /// <summary>
    /// Fixed user id. The auth fake returns it as the oid claim, favourites are loaded for it, and
    /// tests use it to key the user's own memo filter.
    /// </summary>
    public static readonly UserId User = UserId.FromRaw("5d0a1f3e-0000-4000-8000-000000000001");

    public static BunitContext Create(Action<IServiceCollection> addHome)
    {
        var ctx = new BunitContext();
        // Loose mode answers JS calls that have no setup with default values instead of failing
        // the render.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        var s = ctx.Services;
        s.AddMudServices();
        s.AddLogging();
        s.AddSharedServices();
        s.AddSingleton(Fake.Of<ILegacySystemService>());
        s.AddSingleton(Fake.Of<IArgumentResolver>());
        s.AddSingleton(Fake.Of<ISubWindowService>());
        s.AddSingleton(Fake.Of<ILaunchService>());
        // Every method returning Task<bool> answers true, so confirmations go ahead.
        s.AddSingleton(Fake.Of<IMessageBoxService>(Task.FromResult(true)));
        s.AddSingleton(Fake.Of<IGallenoListProvider>(Task.FromResult<IReadOnlyList<GallenoDto>>([])));
        // One answer per return type: the claims dictionary goes to methods returning that
        // dictionary task, and the token to those returning Task<string?>.
        s.AddSingleton(Fake.Of<IAuthService>(
            Task.FromResult<IReadOnlyDictionary<string, string>>(new Dictionary<string, string> { ["oid"] = User.Value! }),
            Task.FromResult<string?>("azure-ad-token")));
        s.AddSingleton<INsModalService, OkModal>();
        s.AddSingleton<IFavoriteRepository, MemoryFavorites>();
        s.AddSingleton<IDomainMenuService, OneItemMenus>();
        s.AddSingleton(new NoticeThemeOptions());
        s.AddWpfDomainModules();
        // The caller's registrations come last, so a single resolve returns them over anything
        // registered above; HomeMemoTests replaces the office list this way.
        addHome(s);

        // User info and the logged-in flag are set through the initializer once the provider
        // exists. Favourites are loaded synchronously so the widgets start with them in place.
        var settings = ctx.Services.GetRequiredService<IAppSettingsInitializer>();
        settings.SetUserInfo(CustomerId.FromRaw("C001"), User, "利用者");
        settings.SetLoggedIn(true);
        ctx.Services.GetRequiredService<IFavoritesService>().LoadAsync(User).GetAwaiter().GetResult();
        // MudBlazor popovers such as drop-downs and tooltips need this provider in the render tree
        // to show.
        ctx.Render<MudBlazor.MudPopoverProvider>();
        return ctx;
    }

    /// <summary>
    /// Only valid for services registered through Fake.Of; any other registration makes the cast
    /// throw.
    /// </summary>
    public static Fake Recorder<T>(this BunitContext ctx) where T : class
        => (Fake)(object)ctx.Services.GetRequiredService<T>();
}

/// <summary>An interface stand-in that records its calls and answers with the first given value of the return type.</summary>
public class Fake : DispatchProxy
{
    /// <summary>
    /// Candidate answers, tried against each call's return type in the order given.
    /// </summary>
    private object[] _answers = [];

    public List<(string Method, object?[] Args)> Calls { get; } = new();

    public static T Of<T>(params object[] answers) where T : class
    {
        var proxy = Create<T, Fake>();
        ((Fake)(object)proxy)._answers = answers;
        return proxy;
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        // Every call is recorded, with an empty array when there are no arguments.
        Calls.Add((method!.Name, args ?? []));
        var type = method.ReturnType;
        // A given answer is used when it is an instance of the return type. Otherwise Task gets a
        // completed task, and Task<T> a finished task whose result is null or T's zero value.
        // Other value types get their default, and reference types or void get null. With
        // Task.FromResult(true) as an answer, a method returning plain Task also gets that task,
        // since Task<bool> is a Task.
        return _answers.FirstOrDefault(type.IsInstanceOfType)
            ?? (type == typeof(Task) ? Task.CompletedTask
            : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>)
                ? typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(type.GetGenericArguments()).Invoke(null, [null])
            : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);
    }
}

/// <summary>Every modal is confirmed with its default choice.</summary>
internal sealed class OkModal : INsModalService
{
    /// <summary>
    /// Each ShowAsync confirms at once, so code awaiting a dialog takes its OK branch.
    /// </summary>
    public Task<NsModalResult> ShowAsync(NsModalOptions options, RenderFragment? bodyContent = null) => Task.FromResult(NsModalResult.Ok);

    public Task<NsModalResult> ShowAsync<TBody>(NsModalOptions options, Dictionary<string, object?>? bodyParameters = null) where TBody : ComponentBase
        => Task.FromResult(NsModalResult.Ok);

    /// <summary>
    /// The handle-based modals throw if a test reaches them.
    /// </summary>
    public Task<NsModalHandle> OpenAsync(NsModalOptions options, RenderFragment? bodyContent = null) => throw new NotSupportedException();

    public Task<NsModalHandle> OpenAsync<TBody>(NsModalOptions options, Dictionary<string, object?>? bodyParameters = null) where TBody : ComponentBase
        => throw new NotSupportedException();

    /// <summary>
    /// The radio dialog returns OK with whatever default the caller passed.
    /// </summary>
    public Task<NsModalRadioResult<TValue>> ShowRadioAsync<TValue>(NsModalOptions options, string description, IEnumerable<NsModalRadioItem<TValue>> items, TValue? defaultValue = default)
        => Task.FromResult(new NsModalRadioResult<TValue>(NsModalResult.Ok, defaultValue));
}

/// <summary>The favourites store of the host, in memory; Saved is the last list written.</summary>
internal sealed class MemoryFavorites : IFavoriteRepository
{
    public List<string> Saved { get; private set; } = new();

    public Task<FavoriteList> FindByUserIdAsync(UserId userId) => Task.FromResult(new FavoriteList());

    public Task<bool> SaveAsync(UserId userId, FavoriteList list)
    {
        // Only the menu ids of the last list written are kept; reads always return an empty list.
        Saved = list.Items.Select(i => i.MenuId).ToList();
        return Task.FromResult(true);
    }
}

/// <summary>The host's menu layout: one page item for each of an office, a contract-bound and an always-on domain.</summary>
internal sealed class OneItemMenus : IDomainMenuService
{
    /// <summary>
    /// Only OLDJGY, WAGES and HOSHU have a layout, each with one page item whose ids come from the
    /// domain id, such as OLDJGY_001 and OLDJGY_Sub001. Any other id gets none.
    /// </summary>
    public IEnumerable<MenuItem> GetDomainMenuLayout(string domainId) => domainId is "OLDJGY" or "WAGES" or "HOSHU"
        ? [new MenuItem(MenuActionType.Page, domainId + "_001", domainId + " 一覧", "list", null, domainId, domainId + "_Sub001")]
        : [];

    /// <summary>
    /// Every category id maps to the same name.
    /// </summary>
    public string? GetMenuCategory(string categoryId) => "基本";
}
