namespace Lanletro.Shared.Visibility;

/// <summary>
/// A retained visibility exception: the field that keeps its own visibility handling and the reason it is retained.
/// </summary>
public sealed record VisibilityRetainedField(string Field, string Reason);
