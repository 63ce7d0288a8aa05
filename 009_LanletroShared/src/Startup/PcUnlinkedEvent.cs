using System;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Startup;

/// <summary>
/// CustomerPC と Customer の紐付けが解かれた事実。
///
/// 本 event 自体は PcLinkIntegrationEventHandlers の Topology 購読によっても vendor 集計が
/// 動くが、persona 特化 BC の可視集合（readmodel_user_vendors.saas_linked フラグ等）を
/// 直接 reflect するためには「この Customer の紐付けが失われた」という明示的通達が必要。
/// </summary>
public sealed record PcUnlinkedEvent(
    CustomerId CustomerId,
    DateTime UnlinkedAt);
