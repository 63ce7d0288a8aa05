using System.Collections.ObjectModel;

namespace Lanletro.Shared.Import;

/// <summary>取込で上書きから守るキーの一覧。</summary>
public sealed class ProtectedKeys<T>(IList<T> keys) : ReadOnlyCollection<T>(keys);
