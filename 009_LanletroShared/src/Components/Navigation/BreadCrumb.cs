using Microsoft.AspNetCore.Components;

namespace Lanletro.Shared.Components.Navigation;

/// <summary>
/// ブレッドクラム表示コンポーネント（表示要素を持たない）。
/// </summary>
public class BreadCrumb : ComponentBase
{
}
