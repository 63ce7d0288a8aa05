using System;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Startup;

/// <summary>
/// 顧客の Admin フラグが ON/OFF された事実。
///
/// 購読先 persona 特化 BC にて readmodel_users.is_admin_flag 列を同期するために使用する。
/// admin grant 自体は Admin context 内 write で完結するが、persona 特化 BC は別スキーマ
/// のため DB 直接共有不可。
/// </summary>
public sealed record AdminStatusChangedEvent(
    UserId UserId,
    DateTime ChangedAt,
    bool IsAdmin,
    string Reason);
