/*
 * Describes a field by its database key, display text and optional focus key.
 */
namespace Lanletro.Shared.Fields;

public sealed record FieldDef(string DbKey, string Display, string? FocusKey = null);
