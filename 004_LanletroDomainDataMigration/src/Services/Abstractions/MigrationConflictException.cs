/*
 * Sealed exception carrying only a message; it adds nothing to Exception.
 */
using System;

namespace Lanletro.Domain.DataMigration.Services.Abstractions;

public sealed class MigrationConflictException : Exception
{
    public MigrationConflictException(string message)
        : base(message)
    {
    }
}
