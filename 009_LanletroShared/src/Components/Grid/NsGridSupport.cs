using System;

namespace Lanletro.Shared.Components.Grid;

/// <summary>
/// Records compare by both fields, so options sharing a Value but differing in Label are unequal.
/// </summary>
public sealed record NsGridIntOption(int Value, string Label);

/// <summary>
/// One column of a multi-column export: a header and a string extractor.
/// </summary>
public sealed record NsGridExportPart<TRow>(string Header, Func<TRow, string> Get);

/// <summary>
/// One inline cell-edit validation failure. ColItemId names the column that
/// failed, when the rule is column-specific.
/// </summary>
public sealed record NsInlineEditError(string Message, string? ColItemId = null);
