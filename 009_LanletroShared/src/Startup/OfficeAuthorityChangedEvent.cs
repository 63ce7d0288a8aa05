using System;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Startup;

/// <summary>
/// 顧客の OfficeAuthority 二階建て（TenantRole / IsTenantOwner）が変化した事実（複合イベント）。
///
/// role grant/revoke と owner grant/revoke はすべて同じイベントへ集約する。
/// 購読先 persona 特化 BC（app-membership 側）が以下を同期するために使用する。
///
/// <list type="bullet">
///   <item>readmodel_users.is_tenant_owner 列（boolean）— is_tenant_owner 値そのもの</item>
///   <item>readmodel_user_roles 表 — 無期限 tenant_role 集合の return-set</item>
/// </list>
///
/// 上記は OfficeAuthorityRepository が「該当顧客の現在の OfficeAuthority 全体」を引いて
/// そのスナップショットから readmodel row を上書きする UPSERT 形で構築する想定。
/// 期限付き / 期限切れ tenant_role は readmodel_user_roles へ反映しない。
///
/// 複合イベントを採用する根拠は spec/distill/app-membership/SM-README.md §3.6 参照。
/// 購読者側はどのフィールドが変化したかに依存せず、現在の OfficeAuthority をまるごと再構築する実装を取る。
/// </summary>
public sealed record OfficeAuthorityChangedEvent(
    UserId UserId,
    DateTime ChangedAt,
    string ChangeKind);
