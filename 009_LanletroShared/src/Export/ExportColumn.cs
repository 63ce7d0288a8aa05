/*
 * Pairs a header string with a function mapping each item to a possibly null value.
 */
using System;

namespace Lanletro.Shared.Export
{
    public record ExportColumn<T>(string Header, Func<T, object?> ValueSelector);
}
