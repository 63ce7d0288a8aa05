using Bunit;
using Lanletro.Domain.GALLENO;
using Lanletro.Domain.GALLENO.Pages.SubContents;
using Lanletro.Domain.GALLENO.Services;
using Lanletro.Domain.GALLENO.Services.Department;
using Lanletro.Domain.GALLENO.Services.GallenoCopyNotification;
using Lanletro.Domain.GALLENO.Services.Geography;
using Lanletro.Domain.GALLENO.Services.Housing;
using Lanletro.Domain.GALLENO.Services.JobPost;
using Lanletro.Domain.GALLENO.Services.LocalGovOrg;
using Lanletro.Domain.GALLENO.Services.Location;
using Lanletro.Domain.GALLENO.Services.MasterCache;
using Lanletro.Domain.GALLENO.Services.MasterLookup;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Domain.GALLENO.Services.PayrollSystemGroup;
using Lanletro.Domain.GALLENO.Services.Qualification;
using Lanletro.Domain.GALLENO.Services.Syotei;
using Lanletro.Domain.GALLENO.Services.TransBank;
using Lanletro.Shared.Abstractions;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Galleno;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.AddressSearch;
using Lanletro.Shared.Services.CodeMaster;
using Lanletro.Shared.Services.DomainMenu;
using Lanletro.Shared.Services.FinanceInst;
using Lanletro.Shared.Services.HelloWorkOfficeSearch;
using Lanletro.Shared.Services.Import;
using Lanletro.Shared.Services.LaborStandardsOfficeSearch;
using Lanletro.Shared.Services.PensionOfficeSearch;
using Lanletro.Shared.Services.SpreadItem;
using Lanletro.Shared.Services.TaxOfficeSearch;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;
using Lanletro.Tests.Shared.Components;
using Lanletro.Tests.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Xunit;

namespace Lanletro.Tests.Galleno.Pages;

/// <summary>
/// The GALLENO pages in SkipLogin mode: AddSharedServices, the InMemory services as the host's
/// AddGallenoCmnMasterServices registers them with SkipLogin, and the host's GALLENO module,
/// notifier and copy coordinator. The host's own windows, hubs and sign-in are do-nothing stand-ins.
/// </summary>
public abstract class GallenoPageContext : MudTestContext
{
    protected GallenoPageContext()
    {
        // Pages load and save through several awaited steps; the build machine is shared.
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ApiEndpoints:CustomerDbApi"] = "http://localhost/",
            ["SignalR:Enabled"] = "false",
        }).Build();
        Services.AddSingleton<IConfiguration>(config);
        Services.AddLogging();
        Services.AddSharedServices();
        Services.AddGallenoPermissionClients(config);

        Services.AddSingleton<IHousingService, InMemoryHousingService>();
        Services.AddSingleton<IJobPostService, InMemoryJobPostService>();
        Services.AddSingleton<IQualificationService, InMemoryQualificationService>();
        Services.AddSingleton<InMemorySpreadItemSettingService>();
        Services.AddSingleton<ISpreadItemSettingService>(sp => sp.GetRequiredService<InMemorySpreadItemSettingService>());
        Services.AddSingleton<IDepartmentService, InMemoryDepartmentService>();
        Services.AddSingleton<IPayrollSystemGroupService, InMemoryPayrollSystemGroupService>();
        Services.AddSingleton<ILocalGovOrgService, InMemoryLocalGovOrgService>();
        Services.AddSingleton<IOfficeService, InMemoryOfficeService>();
        Services.AddSingleton<IGeographyService, InMemoryGeographyService>();
        Services.AddSingleton<ISyoteiService, InMemorySyoteiService>();
        Services.AddSingleton<ISyoteiWorkService, InMemorySyoteiWorkService>();
        Services.AddSingleton<ILocationService, InMemoryLocationService>();
        Services.AddSingleton<ICodeMasterService, InMemoryCodeMasterService>();
        Services.AddSingleton<IKubunLoader, InMemoryKubunLoader>();
        Services.AddSingleton<IImportPresetService, InMemoryImportPresetService>();
        Services.AddSingleton<IMasterLookupService, InMemoryMasterLookupService>();
        Services.AddSingleton<IAddressSearchService, InMemoryAddressSearchService>();
        Services.AddSingleton<IPensionOfficeSearchService, InMemoryPensionOfficeSearchService>();
        Services.AddSingleton<ITaxOfficeSearchService, InMemoryTaxOfficeSearchService>();
        Services.AddSingleton<ILaborStandardsOfficeSearchService, InMemoryLaborStandardsOfficeSearchService>();
        Services.AddSingleton<IHelloWorkOfficeSearchService, InMemoryHelloWorkOfficeSearchService>();
        Services.AddSingleton<StaticMasterCache>();
        Services.AddSingleton<IStaticMasterCache>(sp => sp.GetRequiredService<StaticMasterCache>());
        Services.AddSingleton<ITransBankService, InMemoryTransBankService>();
        Services.AddSingleton<IFinanceInstService, InMemoryFinanceInstService>();

        Services.AddSingleton<IDomainModule, GALLENOModule>();
        Services.AddSingleton<IGallenoMasterChangeNotifier, GallenoMasterChangeNotifier>();
        Services.AddSingleton<IGallenoCopyHubClient, GallenoCopyHubClient>();
        Services.AddSingleton<IGallenoCopyNotificationCoordinator, GallenoCopyNotificationCoordinator>();
        Services.AddSingleton<IDomainRegistry, DomainRegistry>();

        SharedServicesHost.AddHostFakes(Services, typeof(ISubWindowService), typeof(INotificationHubClient),
            typeof(IOfficeAuthorityHubClient), typeof(ISessionTokenService), typeof(IAdminStatusProvider),
            typeof(IMainWindowActivator), typeof(IArgumentResolver), typeof(IDomainMenuService),
            typeof(IFileOpenService), typeof(IExternalLauncher), typeof(ILegacySystemService));
    }

    protected IOfficeService Offices => Services.GetRequiredService<IOfficeService>();

    /// <summary>Where dialogs and message boxes are drawn.</summary>
    protected IRenderedComponent<MudDialogProvider> Dialogs { get; private set; } = default!;

    /// <summary>Renders the component beside a dialog provider, as the window host does.</summary>
    protected IRenderedComponent<TComponent> RenderInWindow<TComponent>(Action<ComponentParameterCollectionBuilder<TComponent>>? parameters = null)
        where TComponent : IComponent
    {
        Dialogs ??= Render<MudDialogProvider>();
        return Render(parameters ?? (_ => { }));
    }

    /// <summary>The first button of the rendered markup whose text is exactly <paramref name="text"/>.</summary>
    protected static AngleSharp.Dom.IElement Button<T>(IRenderedComponent<T> cut, string text) where T : IComponent
        => cut.WaitForElements("button").First(b => b.TextContent.Trim() == text);

    protected async Task<IRenderedComponent<GallenoOfficeCrossDomainWindow>> RenderDetailAsync(string code)
    {
        var office = (await Offices.GetListAsync()).Single(o => o.事業所コード == code);
        var cut = RenderInWindow<GallenoOfficeCrossDomainWindow>(p => p.Add(x => x.Office, office));
        cut.WaitForAssertion(() => Assert.Contains("data-ns-field=\"Name\"", cut.Markup));
        return cut;
    }
}
