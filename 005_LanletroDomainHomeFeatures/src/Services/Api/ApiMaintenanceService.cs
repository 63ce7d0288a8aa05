/*
 * Fetches the current maintenance status. A null response is replaced by a new default
 * MaintenanceStatusResponse, so callers never receive null.
 */
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Startup;

namespace Lanletro.Domain.Home.Services.Api;

/// <summary>メンテナンス状態をシステム DB の API（GET api/maintenance/status）から取る。</summary>
public class ApiMaintenanceService : ApiClientBase, IMaintenanceService
{
    public ApiMaintenanceService(HttpClient httpClient) : base(httpClient) { }

    public async Task<MaintenanceStatusResponse> GetCurrentStatusAsync()
        => await GetAsync<MaintenanceStatusResponse>("api/maintenance/status") ?? new MaintenanceStatusResponse();
}
