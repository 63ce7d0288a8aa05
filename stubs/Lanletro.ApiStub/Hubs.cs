// Stand-in for the SignalR hubs of the SystemDb and CustomerDb API servers.
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;

namespace Lanletro.ApiStub;

/// <summary>SystemDb hubs/notification: per-user messages (AdminStatusChanged, PcUnlinked, AccountDeleted).</summary>
public sealed class NotificationHub : Hub;

/// <summary>SystemDb hubs/adminuser: BulkDeleteProgress, and the clients' own UserListChanged fan-out.</summary>
public sealed class AdminUserHub : Hub
{
    public Task BroadcastUserListChanged(JsonElement evt) => Clients.Others.SendAsync("UserListChanged", evt);
}

/// <summary>CustomerDb hubs/customer-notification: office authority, GALLENO copy and migration messages.</summary>
public sealed class CustomerNotificationHub : Hub;

/// <summary>Sends from the routes; a connection's user is the oid of its bearer token.</summary>
internal sealed class HubSender(
    IHubContext<NotificationHub> notification,
    IHubContext<AdminUserHub> adminUser,
    IHubContext<CustomerNotificationHub> customer)
{
    public Task ToUser(string userId, string method, object arg) => notification.Clients.User(userId).SendAsync(method, arg);

    public Task ToAdminUsers(string method, object arg) => adminUser.Clients.All.SendAsync(method, arg);

    public Task ToCustomer(string method, object arg) => customer.Clients.All.SendAsync(method, arg);

    public Task ToCustomerUser(string userId, string method, object arg) => customer.Clients.User(userId).SendAsync(method, arg);
}
