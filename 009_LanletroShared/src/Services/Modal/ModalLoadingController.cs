using Lanletro.Shared.Services.Loading;

namespace Lanletro.Shared.Services.Modal;

/// <summary>
/// モーダル 1 つ分の読込中表示。画面全体の <see cref="LoadingService"/> と同じ振る舞いを持つ。
/// </summary>
public sealed class ModalLoadingController : LoadingService, IModalLoadingController
{
}
