/*
 * Event records that report a migration being cancelled, or finishing with a success flag and
 * error text.
 */
namespace Lanletro.Shared.Services.EventBus;

public record MigrationCancelledNotice : IAppEvent;

public record MigrationCompletedNotice(bool Success, string Error) : IAppEvent;
